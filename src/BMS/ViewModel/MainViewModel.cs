/*
 * Builds one BatteryManagement model, hands it to the data service together with either a
 * Bluetooth or an FTDI connection, and shares that same instance with the dashboard, settings and
 * calibration view models. It tracks the visible tab through SwitchTabMessage and reacts to the
 * model's State changes, which arrive through PropertyChanged, by starting or stopping data
 * reading or resetting the model. Discovery is a chain of callbacks: once a device is found, a
 * disconnect handler is registered and settings are read. After the read, the current tab decides
 * the next state, and a lost device resets the model and restarts discovery.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using _123BluetoothConnection;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using _zenteRo;
using _123FTDIConnection;
using BMS.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace BMS.ViewModel
{
	public class MainViewModel : ViewModelBase
	{
		private readonly IDataService _dataService;
		private FtdiDeviceConnection _ftdiDeviceConnection;
		private BluetoothDeviceConnection _bluetoothDeviceConnection;
		private BatteryManagement _batteryManagement;
		private ViewTabs _currentViewTab;
		private string _debugText;

		public MainViewModel(IDataService dataService)
		{
			_dataService = dataService;

			StartDiscoveringCommand = new RelayCommand(StartDiscovering);
			ViewLoadedCommand = new RelayCommand(StartModel);
			WindowClosing = new RelayCommand(HandleWindowClosing);

			// InitModel runs before the tab message is sent, so the model and the child view
			// models already exist by the time anything can react.
			InitModel();

			// register to switch tab message
			Messenger.Default.Register<SwitchTabMessage>(this, ViewTabSwitched);

			// Starting with the dashboard
			Messenger.Default.Send(new SwitchTabMessage
				                       {
					                       CurrentViewTab = ViewTabs.Dashboard
				                       });
		}

		public DashboardViewModel DashboardViewModel { get; set; }
		public SettingsViewModel SettingsViewModel { get; set; }
		public CalibrationSettingsViewModel CalibrationSettingsViewModel { get; set; }

		/// <summary>
		/// Only records the tab. StartDiscovering reads it later, after settings are read, to pick
		/// the next state.
		/// </summary>
		private void ViewTabSwitched(SwitchTabMessage newViewTab)
		{
			_currentViewTab = newViewTab.CurrentViewTab;
		}

		/// <summary>
		/// Both flags are set back to true first, so they are false only while the state is
		/// ReadSettings. A state that matches no case changes nothing beyond the flags.
		/// </summary>
		public void HandleStateChange(BatteryManagementState newState)
		{
			// reset the flags
			SettingsViewModel.IsNotReadingSettings = true;
			DashboardViewModel.IsNotReadingSettings = true;

			switch (newState)
			{
				case BatteryManagementState.ReadSettings:
					DashboardViewModel.IsNotReadingSettings = false;
					SettingsViewModel.IsNotReadingSettings = false;
					break;
				case BatteryManagementState.WriteSettings:
					_dataService.StopReadingData();
					break;
				case BatteryManagementState.ReadData:
					_dataService.StartReadingData();
					break;
				case BatteryManagementState.NotDiscovered:
					BatteryManagement.ResetModel();
					break;
			}
		}

		public void HandleWindowClosing()
		{
			// Settings are saved from the model before the application shuts down. Saving
			// afterwards would not run.
			BMSSettings.Save(BatteryManagement);

			Application.Current.Shutdown();
		}

		public void InitModel()
		{
			// The product type chosen at application level decides what kind of model is built.
			// The same value also appears in status texts and the title.
			_batteryManagement = new BatteryManagement(App.ProductType);

			// Exactly one connection is created. Cleanup later resets only the FTDI one, which
			// stays null when Bluetooth is chosen.
			if (App.UseBluetooth)
			{
				_bluetoothDeviceConnection = new BluetoothDeviceConnection
					                             {
						                             IsMaster = App.IsMaster,
						                             FilterFirstData = true
					                             };

				// Setup debug output
				_bluetoothDeviceConnection.DebugMessageEvent += OnDebugMessage;

				_dataService.Initialize(BatteryManagement, _bluetoothDeviceConnection);
			}
			else
			{
				_ftdiDeviceConnection = new FtdiDeviceConnection();
				_ftdiDeviceConnection.DebugMessageEvent += OnDebugMessage;

				_dataService.Initialize(BatteryManagement, _ftdiDeviceConnection);
			}

			// Create and setup all viewmodels using this instance
			DashboardViewModel = SimpleIoc.Default.GetInstance<DashboardViewModel>();
			DashboardViewModel.BatteryManagement = BatteryManagement;

			SettingsViewModel = SimpleIoc.Default.GetInstance<SettingsViewModel>();
			SettingsViewModel.BatteryManagement = BatteryManagement;

			CalibrationSettingsViewModel = SimpleIoc.Default.GetInstance<CalibrationSettingsViewModel>();
			CalibrationSettingsViewModel.BatteryManagement = BatteryManagement;

			// The child view models are assigned before the model's PropertyChanged is subscribed
			// below, because HandleStateChange dereferences them. The following State changes are
			// handled by HandleStateChange. ReadSettings clears the reading flags during the load,
			// and NotDiscovered calls ResetModel.
			SettingsViewModel.CalibrationSettings = CalibrationSettingsViewModel;

			// Register to property changes of the model
			BatteryManagement.PropertyChanged += BatteryManagementPropertyChanged;

			// Bring model into a known state
			BatteryManagement.State = BatteryManagementState.ReadSettings;

			// Load any stored settings
			BMSSettings.Load(BatteryManagement);

			// Change the model state
			BatteryManagement.State = BatteryManagementState.NotDiscovered;
		}

		private void OnDebugMessage(string pMessage)
		{
			// Starts from null. In C#, null plus a string gives the string, so the first message
			// has no leading text. Each message ends with a newline.
			DebugText = DebugText+pMessage + Environment.NewLine;
		}

		public void StartModel()
		{
			StartDiscovering();
		}

		public void StartDiscovering()
		{
			// show progress message
			Messenger.Default.Send(new StatusMessage
				                       {
					                       IsError = false,
					                       Text = "Searching for " + App.ProductType + " devices...",
					                       DoNotHide = true
				                       });

			// Every successful discovery registers a disconnect handler and then starts a settings
			// read on the same data service.
			_dataService.StartDiscovering(
				(batteryManagement, error) =>
				{
					// try to do proper disconnect if device gets disconnected
					_dataService.DetectDeviceDisconnection((lostModel, lostError) =>
						{
							// Setting State to NotDiscovered also runs ResetModel again through
							// HandleStateChange. StartDiscovering then begins a new search.
							_batteryManagement.ResetModel();
							_batteryManagement.Connected = false;
							_batteryManagement.State = BatteryManagementState.NotDiscovered;

							// Start discovering again
							StartDiscovering();
						});

					// show progress message
					Messenger.Default.Send(
						new StatusMessage
							{
								IsError = false,
								Text = "Reading " + App.ProductType + " settings...",
								DoNotHide = true
							});

					_dataService.ReadSettings((readModel, readError) =>
						{
							// show status message
							if (readError != null)
							{
								Messenger.Default.Send(new StatusMessage
									                       {
										                       IsError = true,
										                       Text = "Error reading " + App.ProductType + " settings"
									                       });
							}
							else
							{
								// What the unit holds now: the calibration window's Save sends only what differs.
								readModel.OriginalCalibrationSettings = readModel.CalibrationSettings.Copy();
								Messenger.Default.Send(new StatusMessage
									                       {
										                       IsError = false,
										                       Text = "Finished reading " + App.ProductType + " settings"
									                       });
							}

							// This runs even after a read error. On the Settings tab the model
							// returns to NotDiscovered. On the Dashboard, ReadData makes
							// HandleStateChange start data reading. On any other tab the state is
							// left as it is.
							if (_currentViewTab == ViewTabs.Settings)
							{
								readModel.State = BatteryManagementState.NotDiscovered;
							}
							else if (_currentViewTab == ViewTabs.Dashboard)
							{
								// Let it connect to the device in order to read data for the dashboard
								readModel.State = BatteryManagementState.ReadData;
							}
						});
				});
		}

		public string AppVersion
		{
			get
			{
				var assemblyName = Assembly.GetExecutingAssembly().GetName();
				return assemblyName.Version.Major + "." + assemblyName.Version.Minor + "." + assemblyName.Version.Build;
			}
		}

		public string AppTitle
		{
			get
			{
				if (App.ProductType == EProductType.BMS)
				{
					// The doubled backslash is a C# escape, so the title shows one backslash, for
					// example 123\BMS v1.2.3.
					return ("123\\BMS v" + AppVersion);
				}
				if (App.ProductType == EProductType.OffGrid)
				{
					return ("123\\OffGrid v" + AppVersion);
				}
				// Product types other than BMS and OffGrid get an empty title.
				return string.Empty;
			}
		}

		#region Properties

		public string FirmwareVersion
		{
			get
			{
				if (IsInDesignModeStatic)
				{
					return "V3.1";
				}
				// Returns "V" alone when no model exists. Otherwise it prefixes the model's
				// version.
				return BatteryManagement == null ? "V" : ("V" + BatteryManagement.Version);
			}

			// The assigned value is discarded. The setter only raises the change notification, and
			// the getter then reads the model again.
			private set
			{
				RaisePropertyChanged(() => FirmwareVersion);
			}
		}

		public bool Connected
		{
			get
			{
				return BatteryManagement == null ? false : BatteryManagement.Connected;
			}

			// Works the same way as FirmwareVersion: assigning any value just notifies bindings to
			// re-read BatteryManagement.Connected.
			private set
			{
				RaisePropertyChanged(() => Connected);
			}
		}

		#endregion Properties

		#region Logging Properties

		public String DebugText
		{
			get
			{
				return _debugText;
			}
			set
			{
				// Skips the notification when the text is unchanged.
				if (_debugText == value)
				{
					return;
				}
				_debugText = value;
				RaisePropertyChanged(() => DebugText);
			}
		}

		#endregion

		#region CommandHandling

		public RelayCommand StartDiscoveringCommand { get; set; }
		public RelayCommand ViewLoadedCommand { get; set; }
		public RelayCommand WindowClosing { get; set; }

		#endregion CommandHandling

		public BatteryManagement BatteryManagement
		{
			get
			{
				return _batteryManagement;
			}
		}

		private void BatteryManagementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Events from senders other than a BatteryManagement are ignored. The branches below
			// read the owned model, not the sender.
			var batteryManagement = sender as BatteryManagement;
			if (batteryManagement == null)
			{
				return;
			}
			if (e.PropertyName == "Connected")
			{
				Connected = BatteryManagement.Connected;
			}
			else if (e.PropertyName == "Version")
			{
				// The value only triggers the notification, because the private setter ignores it.
				FirmwareVersion = BatteryManagement.Version;
			}
			else if (e.PropertyName == "State")
			{
				// This is the path by which every State assignment in this class reaches
				// HandleStateChange.
				HandleStateChange(BatteryManagement.State);
			}
		}

		/// <summary>
		/// Cleanups this instance.Gets called by the locator if the can be a cleanup
		/// </summary>
		public override void Cleanup()
		{
			// Clean up if needed
			base.Cleanup();

			// Only the FTDI connection is reset here. It is null when Bluetooth was chosen.
			if (_ftdiDeviceConnection != null)
			{
				_ftdiDeviceConnection.Reset();
			}
		}
	}
}
