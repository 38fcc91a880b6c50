/*
 * Contract for a service that reads and writes settings of a battery management device over a
 * DeviceConnection. Initialize supplies the model and the connection, and no other member takes
 * either as an argument. Every read, discovery and set operation returns void and reports through
 * an Action that receives a BatteryManagement and an Exception. Only StartReadingData and
 * StopReadingData have no callback.
 */
using System;
using _LORLALORCore.Model;
using _zenteRo;

namespace _LORLALORCore.Service
{
    /// <summary>
    ///      Defines the data service interface.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// These are the only model and connection the interface ever receives, so the other
        /// members depend on what is passed here.
        /// </summary>
        void Initialize(BatteryManagement batteryManagement, DeviceConnection connection);
        /// <summary>
        /// Discovery and disconnection detection report through the same callback shape as the
        /// reads, so one handler type serves them all.
        /// </summary>
        void StartDiscovering(Action<BatteryManagement, Exception> callback);
        void DetectDeviceDisconnection(Action<BatteryManagement, Exception> callback);
        void ReadSettings(Action<BatteryManagement, Exception> callback);
        void ReadCalibrationSettings(Action<BatteryManagement, Exception> callback);
        void ReadDeviceTime(Action<BatteryManagement, Exception> callback);
        void ReadVoltMeterScale(Action<BatteryManagement, Exception> callback);
        void ReadCurrentSensorNr(Action<BatteryManagement, Exception> callback);
        void ReadCellCapacity(Action<BatteryManagement, Exception> callback);
        void ReadDischargeRestart(Action<BatteryManagement, Exception> callback);
        void ReadChargeRestart(Action<BatteryManagement, Exception> callback);
        void ParseDeviceTime(Action<BatteryManagement, Exception> callback);
        void ReadChargingStartTime(Action<BatteryManagement, Exception> callback);
        void ReadChargingEndTime(Action<BatteryManagement, Exception> callback);
        void ReadChargingAlgorithm(Action<BatteryManagement, Exception> callback);
        void ReadMaxChargeCurrent(Action<BatteryManagement, Exception> callback);
        void ReadMinChargeCurrent(Action<BatteryManagement, Exception> callback);
        void ReadMinCellVoltage(Action<BatteryManagement, Exception> callback);
        void ReadMaxCellVoltage(Action<BatteryManagement, Exception> callback);
        void ReadBypassVoltage(Action<BatteryManagement, Exception> callback);
        void ReadRechargeVoltage(Action<BatteryManagement, Exception> callback);
        void ReadMinCellTemperature(Action<BatteryManagement, Exception> callback);
        void ReadMaxCellTemperature(Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// This pair has no callback, so continuous data does not come back through these calls;
        /// starting and stopping are separate members.
        /// </summary>
        void StartReadingData();
        void StopReadingData();
        
        void SetVoltMeterScale(int scaleNr, Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// Sets the current sensor number and the cell capacity together, so both must be supplied
        /// even when only one changes.
        /// </summary>
        void SetCurrentSensorCapacity(int currentSensorNr, int cellCapacity,Action<BatteryManagement, Exception> callback);
        void SetChargingAlgorithm(ChargeAlgorithms algorithm, Action<BatteryManagement, Exception> callback);
        void SetDischargeRestart(int dischargeRestart, Action<BatteryManagement, Exception> callback);
        void SetChargeRestart(int chargeRestart, Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// Device time and both ends of the charging window are passed as full DateTime values.
        /// </summary>
        void SetDeviceTime(DateTime time, Action<BatteryManagement, Exception> callback);
        void SetChargeStartTime(DateTime time, Action<BatteryManagement, Exception> callback);
        void SetChargeStopTime(DateTime time, Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// Charge current limits are restricted to the enum choices rather than free numbers.
        /// </summary>
        void SetMaxChargeCurrent(MaxChargeCurrent maxChargeCurrent, Action<BatteryManagement, Exception> callback);
        void SetMinChargeCurrent(MinChargeCurrent minChargeCurrent, Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// Voltage thresholds take doubles, while the temperature limits below take whole degrees
        /// Celsius as ints.
        /// </summary>
        void SetMaxCellVoltage(double voltage, Action<BatteryManagement, Exception> callback);
        void SetMinCellVoltage(double voltage, Action<BatteryManagement, Exception> callback);
        void SetRechargeTreshold(double voltage, Action<BatteryManagement, Exception> callback);
        void SetByPassVoltage(double voltage, Action<BatteryManagement, Exception> callback);
        void SetMinCellTemperature(int celsius, Action<BatteryManagement, Exception> callback);
        void SetMaxCellTemperature(int celsius, Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// Takes the settings as they were before editing alongside the edited settings, so an
        /// implementation can compare the two.
        /// </summary>
        void SetCalibrationSettings(CalibrationSettings originalSettings, CalibrationSettings settings, Action<BatteryManagement, Exception> callback);
        /// <summary>
        /// The analog meter setters take a bare int, with no unit in the signature.
        /// </summary>
        void SetCurrentAnalogMeter(int newValue, Action<BatteryManagement, Exception> callback);
        void SetCapacityAnalogMeter(int newValue, Action<BatteryManagement, Exception> callback);
    }
}
