/*
 * Implements IDataService without touching any device. Start and the callback form of ReadSettings
 * do nothing and return, and every other member throws NotImplementedException at once. The class
 * keeps no fields or state, so calls do not affect each other and their order does not matter. No
 * member ever invokes the callback it is given. An exception from the throwing members reaches the
 * caller synchronously and does not arrive as the callback's Exception argument.
 */
using System;
using _zenteRo;
using _LORLALORCore.Model;
using _LORLALORCore.Service;

namespace _LORLALOR.Design {
	public class DesignDataService : IDataService {
		/// <summary>
		/// Both arguments are ignored, so null is accepted for either, and nothing is started or
		/// stored for later members to use.
		/// </summary>
		public void Start(BatteryManagement batteryManagement, DeviceConnection connection) {
		}

		/// <summary>
		/// This overload with no parameters throws, while the callback overload at the end of the
		/// class returns quietly, so the overload a caller picks decides whether it gets an
		/// exception.
		/// </summary>
		public void ReadSettings() {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Both StartDiscovering overloads throw before the callback could run. Code that waits for
		/// a BatteryManagement or an Exception through the callback must also catch the thrown
		/// exception.
		/// </summary>
		public void StartDiscovering(DeviceConnection connection, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Neither Initialize overload keeps the connection or the model, so nothing from it is
		/// available to the read or set members.
		/// </summary>
		public void Initialize(DeviceConnection connection) {
			throw new NotImplementedException();
		}

		public void Initialize(BatteryManagement batteryManagement, DeviceConnection connection) {
			throw new NotImplementedException();
		}

		public void StartDiscovering(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void DetectDeviceDisconnection(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// The two ReadDeviceTime overloads differ only in the callback's first parameter type,
		/// DateTime here and BatteryManagement below. Both throw, so the choice of overload does
		/// not change the outcome.
		/// </summary>
		public void ReadDeviceTime(Action<DateTime, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadCalibrationSettings(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadDeviceTime(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadVoltMeterScale(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadCurrentSensorNr(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadCellCapacity(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadDischargeRestart(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadChargeRestart(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Takes the same callback shape as the read members and throws the same way, so no time
		/// value is parsed.
		/// </summary>
		public void ParseDeviceTime(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadChargingStartTime(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadChargingEndTime(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadChargingAlgorithm(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadMaxChargeCurrent(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadMinChargeCurrent(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadMinCellVoltage(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadMaxCellVoltage(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadBypassVoltage(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadRechargeVoltage(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadMinCellTemperature(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void ReadMaxCellTemperature(Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// The StartReadingData and StopReadingData pairs, with and without a BatteryManagement
		/// argument, all throw. No stream starts or stops, and a Start followed by a Stop fails on
		/// the first call.
		/// </summary>
		public void StartReadingData(BatteryManagement batteryManagement) {
			throw new NotImplementedException();
		}

		public void StopReadingData(BatteryManagement batteryManagement) {
			throw new NotImplementedException();
		}

		public void StartReadingData() {
			throw new NotImplementedException();
		}

		public void StopReadingData() {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Each setter comes in a callback form and a form without one, with the same value
		/// arguments. Both forms throw, so a value such as scaleNr is neither checked nor sent.
		/// </summary>
		public void SetVoltMeterScale(int scaleNr, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// currentSensorNr and cellCapacity are passed together in one call, here and in the
		/// overload without a callback, and neither is range-checked.
		/// </summary>
		public void SetCurrentSensorCapacity(int currentSensorNr, int cellCapacity, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetChargingAlgorithm(ChargeAlgorithms algorithm, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetDischargeRestart(int dischargeRestart, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetChargeRestart(int chargeRestart, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetDeviceTime(DateTime time, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetChargeStartTime(DateTime time, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetChargeStopTime(DateTime time, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetMaxChargeCurrent(MaxChargeCurrent maxChargeCurrent, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetMinChargeCurrent(MinChargeCurrent minChargeCurrent, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Takes the model itself instead of a callback and throws without reading or changing it.
		/// </summary>
		public void ReadChargeAlgorithm(BatteryManagement batteryManagement) {
			throw new NotImplementedException();
		}

		public void SetVoltMeterScale(int scaleNr) {
			throw new NotImplementedException();
		}

		public void SetCurrentSensorCapacity(int currentSensorNr, int cellCapacity) {
			throw new NotImplementedException();
		}

		public void SetChargingAlgorithm(ChargeAlgorithms chargeMode) {
			throw new NotImplementedException();
		}

		public void SetDeviceTime(DateTime time) {
			throw new NotImplementedException();
		}

		public void SetChargeStartTime(DateTime time) {
			throw new NotImplementedException();
		}

		public void SetChargeStopTime(DateTime time) {
			throw new NotImplementedException();
		}

		public void SetMaxChargeCurrent(MaxChargeCurrent maxChargeCurrent) {
			throw new NotImplementedException();
		}

		public void SetMinChargeCurrent(MinChargeCurrent minChargeCurrent) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// The voltage setters take double values. No bounds are applied, so any double, including
		/// negative or NaN, leads to the same exception.
		/// </summary>
		public void SetMaxCellVoltage(double voltage, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetMinCellVoltage(double voltage, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetRechargeTreshold(double voltage, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetByPassVoltage(double voltage, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Temperatures are whole-degree int values. The overloads without a callback take an int
		/// under the name voltage, and both forms throw.
		/// </summary>
		public void SetMinCellTemperature(int celsius, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetMaxCellTemperature(int celsius, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// This form takes originalSettings as well as settings. It throws like the other
		/// SetCalibrationSettings forms, so neither object is read or compared.
		/// </summary>
		public void SetCalibrationSettings(CalibrationSettings originalSettings, CalibrationSettings settings, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetMaxCellVoltage(double voltage) {
			throw new NotImplementedException();
		}

		public void SetMinCellVoltage(double voltage) {
			throw new NotImplementedException();
		}

		public void SetRechargeTreshold(double voltage) {
			throw new NotImplementedException();
		}

		public void SetByPassVoltage(double voltage) {
			throw new NotImplementedException();
		}

		public void SetMinCellTemperature(int voltage) {
			throw new NotImplementedException();
		}

		public void SetMaxCellTemperature(int voltage) {
			throw new NotImplementedException();
		}

		public void SetCalibrationSettings(CalibrationSettings settings, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// The analog meter setters take an int newValue in both forms and throw without using it.
		/// </summary>
		public void SetCurrentAnalogMeter(int newValue, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetCapacityAnalogMeter(int newValue, Action<BatteryManagement, Exception> callback) {
			throw new NotImplementedException();
		}

		public void SetCalibrationSettings(CalibrationSettings settings) {
			throw new NotImplementedException();
		}

		public void SetCurrentAnalogMeter(int newValue) {
			throw new NotImplementedException();
		}

		public void SetCapacityAnalogMeter(int newValue) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns without calling the callback, so a caller gets neither a BatteryManagement nor
		/// an Exception from it. Start is the only other member that returns normally.
		/// </summary>
		public void ReadSettings(Action<BatteryManagement, Exception> callback) { }
	}
}
