/*
 * Binds the settings tab to the shared BatteryManagement model. Every getter reads the model.
 * Every setter goes through SendSetting, which passes the value to a data service call and writes
 * it into the model only when that call reports no error. Changes to the model arrive through
 * OnBatteryManagementPropertyChanged and are raised again under the same name when this class has
 * such a property. The view therefore refreshes without a setter sending the value back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using BMS.Messages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace BMS.ViewModel
{
	/// <summary>
	/// The settings tab. Each property reads the model; setting one sends the value to the unit,
	/// and the model takes it once the unit has echoed the command.
	/// </summary>
	public class SettingsViewModel : BaseTabView
	{
		public SettingsViewModel(IDataService dataService)
			: base(dataService)
		{
			// Reflection runs once per instance. GetProperties returns every public property of
			// the runtime type, inherited ones included, and the model-change handler matches
			// names against this list.
			_properties = GetType().GetProperties();

			ShowCalibrationCommand = new RelayCommand(() => Messenger.Default.Send(new ShowCalibrationMessage()));
		}

		public CalibrationSettingsViewModel CalibrationSettings { get; set; }

		public RelayCommand ShowCalibrationCommand { get; set; }

		/// <summary>
		/// Sends a setting; on the unit's echo the value is stored unless there was an error, and
		/// the state goes back to Connected either way.
		/// </summary>
		private void SendSetting(Action<Action<BatteryManagement, Exception>> send, Action store)
		{
			// The service invokes this delegate with the model and any error. The model itself is
			// written only inside store.
			send(delegate(BatteryManagement batteryManagement, Exception error)
			{
				if (error == null)
				{
					// Without an error the model keeps its old value, so the getter keeps
					// returning it and the control shows the old value again at its next refresh.
					store();
				}
				// This runs on both paths, so a rejected or failed send still leaves the state
				// Connected.
				BatteryManagement.State = BatteryManagementState.Connected;
			});
		}

		public int VoltageScaleNr
		{
			get { return BatteryManagement.VoltageScaleNr; }
			// The setter never writes the model directly. Example: with scale 2 stored, picking 3
			// calls SetVoltMeterScale(3, …). The getter returns 2 until the callback stores 3, and
			// a model notification for VoltageScaleNr then reaches the view.
			set { SendSetting(callback => _dataService.SetVoltMeterScale(value, callback), () => BatteryManagement.VoltageScaleNr = value); }
		}

		/// <summary>
		/// The sensor and the cell capacity are sent together, each with the other's stored value.
		/// </summary>
		public int CurrentSensorNr
		{
			get { return BatteryManagement.CurrentSensorNr; }
			// Example: sensor 2 and capacity 100 are stored and the user picks sensor 3. The call
			// sends 3 and 100, and on success only CurrentSensorNr becomes 3.
			set { SendSetting(callback => _dataService.SetCurrentSensorCapacity(value, BatteryManagement.CellCapacity, callback), () => BatteryManagement.CurrentSensorNr = value); }
		}

		public int CellCapacity
		{
			get { return BatteryManagement.CellCapacity; }
			// The mirror case: the stored sensor number goes along unchanged, and only
			// CellCapacity is stored on success.
			set { SendSetting(callback => _dataService.SetCurrentSensorCapacity(BatteryManagement.CurrentSensorNr, value, callback), () => BatteryManagement.CellCapacity = value); }
		}

		public ChargeAlgorithms ChargeAlgorithm
		{
			get { return BatteryManagement.ChargeAlgorithm; }
			set { SendSetting(callback => _dataService.SetChargingAlgorithm(value, callback), () => BatteryManagement.ChargeAlgorithm = value); }
		}

		public int DischargeRestart
		{
			get { return BatteryManagement.DischargeRestart; }
			set { SendSetting(callback => _dataService.SetDischargeRestart(value, callback), () => BatteryManagement.DischargeRestart = value); }
		}

		public int ChargeRestart
		{
			get { return BatteryManagement.ChargeRestart; }
			set { SendSetting(callback => _dataService.SetChargeRestart(value, callback), () => BatteryManagement.ChargeRestart = value); }
		}

		public DateTime DeviceTime
		{
			get { return BatteryManagement.DeviceTime; }
			// The unit's clock changes only through this call; the model shows the new time only
			// after the callback reports success.
			set { SendSetting(callback => _dataService.SetDeviceTime(value, callback), () => BatteryManagement.DeviceTime = value); }
		}

		public DateTime ChargeStartTime
		{
			get { return BatteryManagement.ChargeStartTime; }
			set { SendSetting(callback => _dataService.SetChargeStartTime(value, callback), () => BatteryManagement.ChargeStartTime = value); }
		}

		public DateTime ChargeStopTime
		{
			get { return BatteryManagement.ChargeStopTime; }
			set { SendSetting(callback => _dataService.SetChargeStopTime(value, callback), () => BatteryManagement.ChargeStopTime = value); }
		}

		public MinChargeCurrent MinChargeCurrent
		{
			get { return BatteryManagement.MinChargeCurrent; }
			set { SendSetting(callback => _dataService.SetMinChargeCurrent(value, callback), () => BatteryManagement.MinChargeCurrent = value); }
		}

		public MaxChargeCurrent MaxChargeCurrent
		{
			get { return BatteryManagement.MaxChargeCurrent; }
			set { SendSetting(callback => _dataService.SetMaxChargeCurrent(value, callback), () => BatteryManagement.MaxChargeCurrent = value); }
		}

		public double MinCellVoltage
		{
			get { return BatteryManagement.MinCellVoltage; }
			set { SendSetting(callback => _dataService.SetMinCellVoltage(value, callback), () => BatteryManagement.MinCellVoltage = value); }
		}

		public double MaxCellVoltage
		{
			get { return BatteryManagement.MaxCellVoltage; }
			set { SendSetting(callback => _dataService.SetMaxCellVoltage(value, callback), () => BatteryManagement.MaxCellVoltage = value); }
		}

		public double BypassVoltage
		{
			get { return BatteryManagement.BypassVoltage; }
			set { SendSetting(callback => _dataService.SetByPassVoltage(value, callback), () => BatteryManagement.BypassVoltage = value); }
		}

		public double RechargeTreshold
		{
			get { return BatteryManagement.RechargeTreshold; }
			set { SendSetting(callback => _dataService.SetRechargeTreshold(value, callback), () => BatteryManagement.RechargeTreshold = value); }
		}

		public int MinCellTemperature
		{
			get { return BatteryManagement.MinCellTemperature; }
			set { SendSetting(callback => _dataService.SetMinCellTemperature(value, callback), () => BatteryManagement.MinCellTemperature = value); }
		}

		public int MaxCellTemperature
		{
			get { return BatteryManagement.MaxCellTemperature; }
			set { SendSetting(callback => _dataService.SetMaxCellTemperature(value, callback), () => BatteryManagement.MaxCellTemperature = value); }
		}

		/// <summary>
		/// A model change only raises the same-named notification: the setters would send the value
		/// back to the unit.
		/// </summary>
		protected override void OnBatteryManagementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Example: a model change to CellCapacity is raised here as CellCapacity, while a
			// model property with no same-named property in this class is dropped.
			if (_properties.Any(property => property.Name == e.PropertyName))
			{
				RaisePropertyChanged(e.PropertyName);
			}
		}
	}
}
