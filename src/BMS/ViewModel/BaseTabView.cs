/*
 * Switches the screen between the settings and dashboard tabs by sending a SwitchTabMessage
 * through the default Messenger and changing the State of the shared BatteryManagement model. The
 * two commands built in the constructor call ShowSettingsTab and ShowDashboardTab. When
 * BatteryManagement is assigned, the PropertyChanged subscription moves from the old model to the
 * new one, and events reach the overridable OnBatteryManagementPropertyChanged. Assign
 * BatteryManagement before either command runs or IsNotReadingSettings is read, because both use
 * it.
 */
using System.Reflection;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BMS.Messages;

namespace BMS.ViewModel {
	public class BaseTabView : ViewModelBase {
		protected PropertyInfo[] _properties;
		private BatteryManagement _batteryManagement;
		private bool _isShowDashboard;
		protected readonly IDataService _dataService;

		public BaseTabView(IDataService dataService) {
			_dataService = dataService;

			SettingsCommand = new RelayCommand(ShowSettingsTab);
			DashboardCommand = new RelayCommand(ShowDashboardTab);
		}

		public void ShowSettingsTab() {
			Messenger.Default.Send<SwitchTabMessage>(new SwitchTabMessage { CurrentViewTab = ViewTabs.Settings });

			// Only a running data stream moves to WriteSettings, which stops it; every other state is
			// left as it is.
			if (BatteryManagement.State == BatteryManagementState.Running)
				BatteryManagement.State = BatteryManagementState.WriteSettings;
		}	

		public void ShowDashboardTab() {
			Messenger.Default.Send<SwitchTabMessage>(new SwitchTabMessage { CurrentViewTab = ViewTabs.Dashboard });
			// Sets ReadData, which starts the data stream, from any state, including ReadingSettings.
			BatteryManagement.State = BatteryManagementState.ReadData;
		}

		#region properties

		public BatteryManagement BatteryManagement {
			get { return _batteryManagement; }
			set {
				if (value == _batteryManagement)
					return;

				if (_batteryManagement != null)
					_batteryManagement.PropertyChanged -= OnBatteryManagementPropertyChanged;

				_batteryManagement = value;
				_batteryManagement.PropertyChanged += OnBatteryManagementPropertyChanged;
				// Every property here reads the model, so the empty name refreshes all of them.
				this.RaisePropertyChanged(string.Empty);
			}
		}

		public bool IsShowDashboard {
			get { return _isShowDashboard; }
			set {
				if (_isShowDashboard == value)
					return;

				_isShowDashboard = value;
				// IsShowSettings is derived from the same field and has no setter of its own, so
				// its notification must be raised here as well.
				this.RaisePropertyChanged(() => this.IsShowDashboard);
				this.RaisePropertyChanged(() => this.IsShowSettings);
			}
		}

		public bool IsShowSettings {
			get { return !_isShowDashboard; }
		}

		#endregion

		public bool IsNotReadingSettings {
			get { return !(BatteryManagement.State == BatteryManagementState.ReadingSettings); }
			// The setter ignores value and only raises the change notification, so assigning any
			// bool makes bindings read State again.
			set { this.RaisePropertyChanged(() => this.IsNotReadingSettings); }
		}

		/// <summary>
		/// Empty hook for subclasses that need to react to property changes on the current model.
		/// </summary>
		protected virtual void OnBatteryManagementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		}

		public RelayCommand SettingsCommand { get; set; }
		public RelayCommand DashboardCommand { get; set; }
	}
}
