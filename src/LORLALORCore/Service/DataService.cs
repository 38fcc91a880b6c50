/*
 * Talks to a battery management device over a DeviceConnection and keeps a shared
 * BatteryManagement model up to date. It connects to the first discovered device whose description
 * matches a known signature, then either polls live data or runs command exchanges. In each
 * exchange a command is written, the device's echo of that command is awaited in the incoming
 * characters, and the text after it is taken as the reply. Which handler gets the reply depends on
 * the BatteryManagement.State value set before the write. Multi-step reads chain themselves: each
 * handler parses into the model and writes the next command, tracking progress in
 * _readSettingIndex or _readSettingName, until the stored callback is called. A new request
 * overwrites the callback, buffers and state of any exchange still waiting.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Timers;
using _LORLALORCore.Model;
using _zenteRo;
using _123Helpers;
using Action = System.Action;
using Timer = System.Timers.Timer;

namespace _LORLALORCore.Service
{
	/// <summary>
	/// Holds one BatteryManagement model and one DeviceConnection, both supplied by Initialize,
	/// which must be called before any other member.
	/// </summary>
	public class DataService : IDataService
	{
		/// <summary>
		/// Picks the parse step ProcessReadSetting runs for a single-setting read. Part1 and Part2
		/// members mark values read as two halves whose reply texts are joined before parsing.
		/// </summary>
		private enum ReadSettingNames
		{
			VoltageScaleNr, 
			CurrentSensorNr, 
			CellCapacity, 
			ChargingAlgorithm, 
			DischargeRestart, 
			ChargeRestart, 
			DeviceTime, 
			ChargingStartTime, 
			ChargingEndTime, 
			MaxChargeCurrent, 
			MinChargeCurrent, 
			MinCellVoltagePart1, 
			MinCellVoltagePart2, 
			MaxCellVoltagePart1, 
			MaxCellVoltagePart2, 
			BypassVoltagePart1, 
			RechargeVoltagePart1, 
			BypassVoltagePart2, 
			RechargeVoltagePart2, 
			MinCellTemperaturePart1, 
			MaxCellTemperaturePart1, 
			MinCellTemperaturePart2, 
			MaxCellTemperaturePart2
		}

		private readonly SystemLog mLog = (new SystemLog(typeof(DataService)));

		/// <summary>
		/// Milliseconds of silence after which the poll timer either resends the data request
		/// (Running) or shuts polling down (StopRunning).
		/// </summary>
		private const Int32 NoDataTimeOut = 500;
		/// <summary>
		/// Live-data request, sent when polling starts, after each record that begins with '7', and
		/// after NoDataTimeOut of silence.
		/// </summary>
		private const String _sendDataChar = "$";
		/// <summary>
		/// Read commands are framed by carriage returns. The device's echo must contain this exact
		/// text before any reply is accepted.
		/// </summary>
		private const String _versionAddress = "\r" + "V" + "@" + "\r";
		private const String _chargeAlgorithmAddress = "\r" + "060" + ">" + "\r";
		private const String _deviceTimeAddress = "\r" + "TR" + "?" + "\r";
		private const String _chargeStartAddress = "\r" + "T1" + "?" + "\r";
		private const String _chargeStopAddress = "\r" + "T2" + "?" + "\r";
		private const String _maxChargeCurrentAddress = "\r" + "180" + ">" + "\r";
		private const String _minChargeCurrentAddress = "\r" + "190" + ">" + "\r";
		private const String _minCellVoltageAddress1 = "\r" + "070" + ">" + "\r";
		private const String _minCellVoltageAddress2 = "\r" + "071" + ">" + "\r";
		private const String _maxCellVoltageAddress1 = "\r" + "080" + ">" + "\r";
		private const String _maxCellVoltageAddress2 = "\r" + "081" + ">" + "\r";
		private const String _bypassVoltageAddress1 = "\r" + "090" + ">" + "\r";
		private const String _bypassVoltageAddress2 = "\r" + "091" + ">" + "\r";
		private const String _rechargeVoltageAddress1 = "\r" + "0A0" + ">" + "\r";
		private const String _rechargeVoltageAddress2 = "\r" + "0A1" + ">" + "\r";
		private const String _minCellTempAddress1 = "\r" + "150" + ">" + "\r";
		private const String _minCellTempAddress2 = "\r" + "151" + ">" + "\r";
		private const String _maxCellTempAddress1 = "\r" + "160" + ">" + "\r";
		private const String _maxCellTempAddress2 = "\r" + "161" + ">" + "\r";
		/// <summary>
		/// These two hold only the bare address because they serve both reads ("\r" + address +
		/// "&gt;\r") and writes (hex value + "&gt;" + address).
		/// </summary>
		private const String _dischargeRestartAddress = "1B0";
		private const String _chargeRestartAddress = "1C0";

		/// <summary>
		/// Calibration addresses read in ReadNextSetting steps 19 to 29 and in
		/// ReadNextCalibrationSetting steps 0 to 10.
		/// </summary>
		private const String _calibrationCurrentScale = "\r" + "0E0" + ">" + "\r";
		private const String _calibrationCurrent0 = "\r" + "000" + ">" + "\r";
		private const String _calibrationCurrent25 = "\r" + "00C" + ">" + "\r";
		private const String _calibrationCurrent50 = "\r" + "019" + ">" + "\r";
		private const String _calibrationCurrent75 = "\r" + "026" + ">" + "\r";
		private const String _calibrationCurrent100 = "\r" + "032" + ">" + "\r";
		private const String _calibrationCapacity0 = "\r" + "100" + ">" + "\r";
		private const String _calibrationCapacity25 = "\r" + "10C" + ">" + "\r";
		private const String _calibrationCapacity50 = "\r" + "119" + ">" + "\r";
		private const String _calibrationCapacity75 = "\r" + "126" + ">" + "\r";
		private const String _calibrationCapacity100 = "\r" + "132" + ">" + "\r";

		private BatteryManagement _batteryManagement;
		/// <summary>
		/// One callback slot shared by every request. Each public request replaces it, so whichever
		/// request was started last receives the completion.
		/// </summary>
		private Action<BatteryManagement, Exception> _currentCallback;
		private Action<DateTime, Exception> _dateTimeCallback;
		/// <summary>
		/// Set by DetectDeviceDisconnection. While it is null, disconnect events are ignored
		/// entirely and the receive handler stays attached.
		/// </summary>
		private Action<BatteryManagement, Exception> _disconnectCallback;
		/// <summary>
		/// Set on connect and cleared on disconnect. WriteCommand throws while it is null, and
		/// discovery connects only while it is null.
		/// </summary>
		private Device _connectedDevice;
		/// <summary>
		/// Partial live-data token that ProcessData builds up across received chunks.
		/// </summary>
		private String _receivedData = String.Empty;
		/// <summary>
		/// Updated on every live-data chunk and when the device becomes ready. The poll timer
		/// compares it against NoDataTimeOut.
		/// </summary>
		private DateTime _lastTimeDataReceived;
		private Timer _checkNoDataReceivedTimer;
		private Timer _longCommandWriter;

		/// <summary>
		/// Reply text of a read exchange, with the echoed command removed once it has been seen.
		/// </summary>
		private String _receivedBuffer;
		/// <summary>
		/// Becomes true once the echo of _sentCommand has been seen. Until then, incoming text is
		/// only accumulated.
		/// </summary>
		private Boolean _receivedCommand;
		private String _receivedCommandData;
		private String _sentCommand;
		/// <summary>
		/// Step number within the ReadSettings or ReadCalibrationSettings chain. It selects which
		/// parser handles the next reply.
		/// </summary>
		private Int32 _readSettingIndex;
		private ReadSettingNames _readSettingName;
		/// <summary>
		/// First half of a two-part value, kept until the reply for the second half arrives.
		/// </summary>
		private String _tempPart;

		private DeviceConnection DeviceConnection { get; set; }

		/// <summary>
		/// Resets every reply buffer and the echo flag, then writes. This keeps leftover text from
		/// the previous exchange from completing this one. If the write reports failure, state
		/// drops to Idle via OnFailureReadSettings and the stored callback is not called.
		/// </summary>
		private void WriteCommand(String command)
		{
			if (_connectedDevice == null)
			{
				throw new Exception("Connected device is null!");
			}

			// The buffers are cleared before the write, so characters arriving during the write
			// land in empty buffers.
			_receivedCommandData = "";
			_receivedBuffer = String.Empty;
			_receivedCommand = false;
			_sentCommand = command;
			Boolean result = DeviceConnection.WriteMultiChar(command);

			if (result == false)
			{
				OnFailureReadSettings(null, null);
			}
		}

		private void WriteCommand(String command, Action<BatteryManagement, Exception> callback)
		{
			_currentCallback = callback;
			_sentCommand = command;
			WriteCommand(_sentCommand);	
		}

		/// <summary>
		/// Sets the WriteCommand state at once so the echo is routed to ProcessWriteCommand, but
		/// performs the write 50 ms later on a timer thread. Each call creates a new timer.
		/// </summary>
		private void WriteAsyncCommand(String command, Action<BatteryManagement, Exception> callback)
		{
			_currentCallback = callback;
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			_sentCommand = command;
			_longCommandWriter = new Timer(50);
			_longCommandWriter.Elapsed += _longCommandWriter_Elapsed;
			_longCommandWriter.Start();
		}

		private void _longCommandWriter_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Detaching and stopping here makes the timer fire only once.
			_longCommandWriter.Elapsed -= _longCommandWriter_Elapsed;
			_longCommandWriter.Stop();
			WriteCommand(_sentCommand);
		}

		public void CancelCommand()
		{
		}

		/// <summary>
		/// A write is complete once its echo appears in the received text. The echo is then taken
		/// out, so later chunks do not call back again.
		/// </summary>
		private void ProcessWriteCommand(String data)
		{
			_receivedCommandData += data;
			// Matching against the accumulated text lets an echo that is split over several chunks
			// still complete the write.
			if (_receivedCommandData.Contains(_sentCommand))
			{
				_receivedCommand = true;
				_receivedCommandData = _receivedCommandData.Replace(_sentCommand, "");
				_currentCallback(_batteryManagement, null);
			}
		}

		/// <summary>
		/// Subscribes to the four connection events. The character-received handler is attached
		/// later, in OnReadyToReceiveData, once a device is ready.
		/// </summary>
		public void Initialize(BatteryManagement batteryManagement, 
			DeviceConnection connection)
		{
			_batteryManagement = batteryManagement;
			DeviceConnection = connection;
			connection.DeviceDiscoveredEvent += OnDeviceDiscoveredEvent;
			connection.DeviceConnectedEvent += OnDeviceConnectedEvent;
			connection.DeviceDisconnectedEvent += OnDeviceDisconnectedEvent;
			connection.ReadyToReceiveDataEvent += OnReadyToReceiveData;
		}

		/// <summary>
		/// The callback is not called on discovery itself. OnReadyToReceiveData calls it after a
		/// matching device has connected and is ready for data.
		/// </summary>
		public void StartDiscovering(Action<BatteryManagement, Exception> callback)
		{
			_currentCallback = callback;
			DeviceConnection.Reset();
			DeviceConnection.StartDiscovering();
		}

		/// <summary>
		/// Registering a callback is what turns on disconnect handling in
		/// OnDeviceDisconnectedEvent.
		/// </summary>
		public void DetectDeviceDisconnection(Action<BatteryManagement, Exception> callback)
		{
			_disconnectCallback = callback;
		}

		/// <summary>
		/// Starts the ReadNextSetting chain with the version command. Replies are numbered from 0.
		/// The callback fires at step 29 when ProductType is IopSerie, or at step 31 otherwise, so
		/// 30 or 32 commands are exchanged.
		/// </summary>
		public void ReadSettings(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSettings;
			_currentCallback = callback;
			_readSettingIndex = 0;
			LogStack();
			WriteCommand(_versionAddress);
		}

		public static void LogStack()
		{
			var st = new StackTrace();
			StackFrame[] stackFrames = st.GetFrames();

			foreach (StackFrame stackFrame in stackFrames)
			{

				MethodBase mb = stackFrame.GetMethod();

				if (mb.Name.Equals("LogStack")) continue;		
			}
		}

		/// <summary>
		/// Starts the 11-step ReadNextCalibrationSetting chain. The callback fires after the reply
		/// for the last capacity entry.
		/// </summary>
		public void ReadCalibrationSettings(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.Calibration;
			_currentCallback = callback;
			_readSettingIndex = 0;
			WriteCommand(_calibrationCurrentScale);
		}

		/// <summary>
		/// Creates a 100 ms timer that watches for silence and sends the first request. From
		/// Running on, incoming text goes to ProcessData, because Running is neither a read state
		/// nor WriteCommand. Each call creates a new timer.
		/// </summary>
		public void StartReadingData()
		{
			_checkNoDataReceivedTimer = new Timer(100);
			_checkNoDataReceivedTimer.Elapsed += CheckNoDataReceivedTimerElapsed;
			_checkNoDataReceivedTimer.Start();
			DeviceConnection.WriteMultiChar(_sendDataChar);
			_batteryManagement.State = BatteryManagementState.Running;
		}

		/// <summary>
		/// Only sets the flag. The poll timer stops itself, resets the model and goes Idle once the
		/// device has been silent for more than NoDataTimeOut.
		/// </summary>
		public void StopReadingData()
		{
			_batteryManagement.State = BatteryManagementState.StopRunning;
		}

		/// <summary>
		/// Single-setting reads set ReadingSetting and a ReadSettingNames value, so the reply is
		/// handled by ProcessReadSetting under that name.
		/// </summary>
		public void ReadDeviceTime(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.DeviceTime;
			WriteCommand(_deviceTimeAddress, callback);
		}

		/// <summary>
		/// The voltage scale, current sensor and cell capacity reads all send the version command,
		/// because all three values come from the one version reply that ParseVersion splits.
		/// </summary>
		public void ReadVoltMeterScale(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.VoltageScaleNr;
			WriteCommand(_versionAddress, callback);
		}

		public void ReadCurrentSensorNr(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.CurrentSensorNr;
			WriteCommand(_versionAddress, callback);
		}

		public void ReadCellCapacity(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.CellCapacity;
			WriteCommand(_versionAddress, callback);
		}

		public void ReadDischargeRestart(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.DischargeRestart;
			WriteCommand("\r" + _dischargeRestartAddress + ">" + "\r", callback);
		}

		public void ReadChargeRestart(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.ChargeRestart;
			WriteCommand("\r" + _chargeRestartAddress + ">" + "\r", callback);
		}	

		/// <summary>
		/// Sends the same command and sets the same state and name as ReadDeviceTime.
		/// </summary>
		public void ParseDeviceTime(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.DeviceTime;
			WriteCommand(_deviceTimeAddress, callback);
		}

		public void ReadChargingStartTime(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.ChargingStartTime;
			WriteCommand(_chargeStartAddress, callback);
		}

		public void ReadChargingEndTime(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.ChargingEndTime;
			WriteCommand(_chargeStopAddress, callback);
		}

		public void ReadChargingAlgorithm(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.ChargingAlgorithm;
			WriteCommand(_chargeAlgorithmAddress, callback);
		}

		public void ReadMaxChargeCurrent(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.MaxChargeCurrent;
			WriteCommand(_maxChargeCurrentAddress, callback);
		}

		public void ReadMinChargeCurrent(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.MinChargeCurrent;
			WriteCommand(_minChargeCurrentAddress, callback);
		}  

		/// <summary>
		/// Only the first half's command is sent here. ProcessReadSetting then requests the second
		/// half and calls back once both replies have been combined.
		/// </summary>
		public void ReadMinCellVoltage(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.MinCellVoltagePart1;
			WriteCommand(_minCellVoltageAddress1, callback);
		}

		public void ReadMaxCellVoltage(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.MaxCellVoltagePart1;
			WriteCommand(_maxCellVoltageAddress1, callback);
		}

		public void ReadBypassVoltage(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.BypassVoltagePart1;
			WriteCommand(_bypassVoltageAddress1, callback);
		}

		public void ReadRechargeVoltage(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.RechargeVoltagePart1;
			WriteCommand(_rechargeVoltageAddress1, callback);
		}

		public void ReadMinCellTemperature(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.MinCellTemperaturePart1;
			WriteCommand(_minCellTempAddress1, callback);
		}

		public void ReadMaxCellTemperature(Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.ReadingSetting;
			_currentCallback = callback;
			_readSettingName = ReadSettingNames.MaxCellTemperaturePart1;
			WriteCommand(_maxCellTempAddress1, callback);
		}
		
		#region Private Methods

		/// <summary>
		/// Runs every 100 ms. Example: data last arrived 600 ms ago while Running, so 600 &gt; 500
		/// and "$" is resent; at 300 ms nothing happens. In any state other than Running or
		/// StopRunning, it does nothing.
		/// </summary>
		private void CheckNoDataReceivedTimerElapsed(Object sender, ElapsedEventArgs e)
		{
			Double diff = DateTime.Now.Subtract(_lastTimeDataReceived).TotalMilliseconds;
			if (_batteryManagement.State == BatteryManagementState.Running && diff > NoDataTimeOut)
			{
				DeviceConnection.WriteMultiChar(_sendDataChar);
				return;
			}

			if (_batteryManagement.State == BatteryManagementState.StopRunning && diff > NoDataTimeOut)
			{
				// Detaching and closing stops further ticks. StartReadingData must create a new
				// timer to poll again.
				_checkNoDataReceivedTimer.Elapsed -= CheckNoDataReceivedTimerElapsed;
				_checkNoDataReceivedTimer.Close();
				_batteryManagement.ResetModel();
				_batteryManagement.EngineRunning = false;
				_batteryManagement.State = BatteryManagementState.Idle;
			}
		}

		/// <summary>
		/// Step i parses the reply to the command sent by step i-1, advances the index and writes
		/// the next command. The case order must match the command order exactly. Two-part values
		/// use an odd step to store the first half and the next step to join both halves. Example:
		/// replies "01" and "A4" at steps 7 and 8 give "01A4" = 420, so MaxCellVoltage = 0.005 *
		/// 420 = 2.1.
		/// </summary>
		private void ReadNextSetting(String data, int i)
		{
			switch (i)
			{
				case 0:
					// The ParseVersion result is ignored. A malformed version reply leaves the
					// earlier model values in place and the chain continues.
					ParseVersion(data);
					_readSettingIndex++;
					WriteCommand(_chargeAlgorithmAddress);
					break;

				case 1:
					ParseChargeAlgorithm(data);
					_readSettingIndex++;
					WriteCommand(_deviceTimeAddress);
					break;

				case 2:
					ParseDeviceTime(data);
					_readSettingIndex++;
					WriteCommand(_chargeStartAddress);
					break;

				case 3:
					ParseChargeStartTime(data);
					_readSettingIndex++;
					WriteCommand(_chargeStopAddress);
					break;

				case 4:
					ParseChargeEndTime(data);
					_readSettingIndex++;
					WriteCommand(_maxChargeCurrentAddress);
					break;

				case 5:
					ParseMaxChargeCurrent(data);
					_readSettingIndex++;
					WriteCommand(_minChargeCurrentAddress);
					break;

				case 6:
					ParseMinChargeCurrent(data);
					_readSettingIndex++;
					WriteCommand(_maxCellVoltageAddress1);
					break;

				case 7:
					_tempPart = data;
					_readSettingIndex++;
					WriteCommand(_maxCellVoltageAddress2);
					break;

				case 8:
					ParseMaxCellVoltage(_tempPart + data);
					_readSettingIndex++;
					WriteCommand(_minCellVoltageAddress1);
					break;

				case 9:
					_tempPart = data;
					_readSettingIndex++;
					WriteCommand(_minCellVoltageAddress2);
					break;

				case 10:
					ParseMinCellVoltage(_tempPart + data);
					_readSettingIndex++;
					WriteCommand(_bypassVoltageAddress1);
					break;

				case 11:
					_tempPart = data;
					_readSettingIndex++;
					WriteCommand(_bypassVoltageAddress2);
					break;

				case 12:
					ParseBypassVoltage(_tempPart + data);
					_readSettingIndex++;
					WriteCommand(_rechargeVoltageAddress1);
					break;

				case 13:
					_tempPart = data;
					_readSettingIndex++;
					WriteCommand(_rechargeVoltageAddress2);
					break;

				case 14:
					ParseRechargeVoltage(_tempPart + data);
					_readSettingIndex++;
					WriteCommand(_maxCellTempAddress1);
					break;

				case 15:
					_tempPart = data;
					_readSettingIndex++;
					WriteCommand(_maxCellTempAddress2);
					break;

				case 16:
					ParseMaxCellTemperature(_tempPart + data);
					_readSettingIndex++;
					WriteCommand(_minCellTempAddress1);
					break;

				case 17:
					_tempPart = data;
					_readSettingIndex++;
					WriteCommand(_minCellTempAddress2);
					break;

				case 18:
					ParseMinCellTemperature(_tempPart + data);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrentScale);
					break;

				case 19:
					// Parsed as decimal, unlike the hex calibration entries. A reply Int32.Parse
					// cannot read throws inside the receive handler, and the chain does not
					// continue.
					_batteryManagement.CalibrationSettings.CurrentMeterScaleNr = Int32.Parse(data);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent0);
					break;

				case 20:
					_batteryManagement.CalibrationSettings.Current0 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent25);
					break;

				case 21:
					_batteryManagement.CalibrationSettings.Current25 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent50);
					break;

				case 22:
					_batteryManagement.CalibrationSettings.Current50 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent75);
					break;

				case 23:
					_batteryManagement.CalibrationSettings.Current75 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent100);
					break;

				case 24:
					_batteryManagement.CalibrationSettings.Current100 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity0);
					break;

				case 25:
					_batteryManagement.CalibrationSettings.Capacity0 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity25);
					break;

				case 26:
					_batteryManagement.CalibrationSettings.Capacity25 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity50);
					break;

				case 27:
					_batteryManagement.CalibrationSettings.Capacity50 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity75);
					break;

				case 28:
					_batteryManagement.CalibrationSettings.Capacity75 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity100);
					break;

                case 29:
					_batteryManagement.CalibrationSettings.Capacity100 = Int32.Parse(data, NumberStyles.HexNumber);

					// For IopSerie products the chain ends here. Other products go on to read the
					// two restart values.
					if (_batteryManagement.ProductType == EProductType.IopSerie)
					{
						_currentCallback(_batteryManagement, null);
					}
					else
					{
						_readSettingIndex++;
						WriteCommand("\r" + _dischargeRestartAddress + ">" + "\r");
					}

					break;

				case 30:
					_batteryManagement.DischargeRestart = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand("\r" + _chargeRestartAddress + ">" + "\r");
					break;

				case 31:
					_batteryManagement.ChargeRestart = Int32.Parse(data, NumberStyles.HexNumber);
					_currentCallback(_batteryManagement, null);
					break;

				// Any index past 31 only calls back.
				default:
					_currentCallback(_batteryManagement, null);
					break;
			}
		}

		/// <summary>
		/// Runs the same calibration reads as ReadNextSetting steps 19 to 29, numbered from 0, and
		/// calls back after step 10.
		/// </summary>
		private void ReadNextCalibrationSetting(String data, 
			Int32 i)
		{
			switch (i)
			{
				case 0:
					_batteryManagement.CalibrationSettings.CurrentMeterScaleNr = Int32.Parse(data);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent0);
					break;

				case 1:
					_batteryManagement.CalibrationSettings.Current0 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent25);
					break;

				case 2:
					_batteryManagement.CalibrationSettings.Current25 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent50);
					break;

				case 3:
					_batteryManagement.CalibrationSettings.Current50 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent75);
					break;

				case 4:
					_batteryManagement.CalibrationSettings.Current75 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCurrent100);
					break;

				case 5:
					_batteryManagement.CalibrationSettings.Current100 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity0);
					break;

				case 6:
					_batteryManagement.CalibrationSettings.Capacity0 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity25);
					break;

				case 7:
					_batteryManagement.CalibrationSettings.Capacity25 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity50);
					break;

				case 8:
					_batteryManagement.CalibrationSettings.Capacity50 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity75);
					break;

				case 9:
					_batteryManagement.CalibrationSettings.Capacity75 = Int32.Parse(data, NumberStyles.HexNumber);
					_readSettingIndex++;
					WriteCommand(_calibrationCapacity100);
					break;

				case 10:
					_batteryManagement.CalibrationSettings.Capacity100 = Int32.Parse(data, NumberStyles.HexNumber);
					_currentCallback(_batteryManagement, null);
					break;

				default:
					_currentCallback(_batteryManagement, null);
					break;
			}
		}

		private void ParseMinCellTemperature(String data)
		{
			// The hex reply is offset by -275. Example: "190" = 400, so the temperature is -275 +
			// 400 = 125.
			_batteryManagement.MinCellTemperature = -275 + Int32.Parse(data, NumberStyles.HexNumber);
		}

		private void ParseMaxCellTemperature(String data)
		{
			_batteryManagement.MaxCellTemperature = -275 + Int32.Parse(data, NumberStyles.HexNumber);
		}

		private void ParseRechargeVoltage(String data)
		{
			// Hex counts are scaled by 0.005. Example: "02EE" = 750, giving 3.75. The same scaling
			// is used for bypass, minimum and maximum cell voltage.
			_batteryManagement.RechargeTreshold = 0.005 * Int32.Parse(data, NumberStyles.HexNumber);
		}

		private void ParseBypassVoltage(String data)
		{
			_batteryManagement.BypassVoltage = 0.005 * Int32.Parse(data, NumberStyles.HexNumber);
		}

		private void ParseMinCellVoltage(String data)
		{
			_batteryManagement.MinCellVoltage = 0.005 * Int32.Parse(data, NumberStyles.HexNumber);
		}

		private void ParseMaxCellVoltage(String data)
		{
			_batteryManagement.MaxCellVoltage = 0.005 * Int32.Parse(data, NumberStyles.HexNumber);
		}

		private void ParseMinChargeCurrent(String data)
		{
			// The reply codes "41" to "4F" and then "50" map, in order, onto 16 enum values. Any
			// other reply leaves MinChargeCurrent unchanged.
			switch (data)
			{
				case "41":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.A2;
					break;
				case "42":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.B3;
					break;
				case "43":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.C4;
					break;
				case "44":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.D5;
					break;
				case "45":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.E6;
					break;

				case "46":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.F7;
					break;

				case "47":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.G8;
					break;

				case "48":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.H9;
					break;

				case "49":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.I10;
					break;

				case "4A":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.J11;
					break;

				case "4B":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.K12;
					break;

				case "4C":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.L13;
					break;

				case "4D":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.M14;
					break;

				case "4E":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.N15;
					break;

				case "4F":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.O16;
					break;

				case "50":
					_batteryManagement.MinChargeCurrent = MinChargeCurrent.P17;
					break;
			}
		}

		private void ParseMaxChargeCurrent(String data)
		{
			// Only "41" to "45" are recognised. Any other reply leaves MaxChargeCurrent unchanged.
			switch (data)
			{
				case "41":
					_batteryManagement.MaxChargeCurrent = MaxChargeCurrent.A20;
					break;

				case "42":
					_batteryManagement.MaxChargeCurrent = MaxChargeCurrent.B40;
					break;

				case "43":
					_batteryManagement.MaxChargeCurrent = MaxChargeCurrent.C60;
					break;

				case "44":
					_batteryManagement.MaxChargeCurrent = MaxChargeCurrent.D80;
					break;

				case "45":
					_batteryManagement.MaxChargeCurrent = MaxChargeCurrent.E100;
					break;
			}
		}

		/// <summary>
		/// DateTime.TryParse uses the current culture. A reply it cannot read leaves the earlier
		/// value in place, and the same holds for the start and device times.
		/// </summary>
		private void ParseChargeEndTime(String data)
		{
			DateTime chargeStopTime;
			Boolean success = DateTime.TryParse(data.Trim(), out chargeStopTime);
			if (success) _batteryManagement.ChargeStopTime = chargeStopTime;
		}

		private void ParseChargeStartTime(String data)
		{
			DateTime chargeStartTime;
			Boolean success = DateTime.TryParse(data.Trim(), out chargeStartTime);
			if (success) _batteryManagement.ChargeStartTime = chargeStartTime;
		}

		private void ParseDeviceTime(String data)
		{
			DateTime deviceTime;
			Boolean success = DateTime.TryParse(data.Trim(), out deviceTime);

			if (success)
			{
				_batteryManagement.DeviceTime = deviceTime;
				// Stores the local time at which the device time was read, alongside the value
				// itself.
				_batteryManagement.LastSyncedDeviceTime = DateTime.Now;
			}
		}

		private void ParseChargeAlgorithm(String data)
		{
			// Exactly one of the three charge flags becomes Selected for "30", "31" or "32". Any
			// other reply changes nothing.
			switch (data)
			{
				case "30":
					_batteryManagement.BalancedCharge.CurrentValue = ChargeState.Selected;
					_batteryManagement.QuickCharge.CurrentValue = ChargeState.Off;
					_batteryManagement.EmergencyCharge.CurrentValue = ChargeState.Off;
					_batteryManagement.ChargeAlgorithm = ChargeAlgorithms.Balanced;
					break;

				case "31":
					_batteryManagement.BalancedCharge.CurrentValue = ChargeState.Off;
					_batteryManagement.QuickCharge.CurrentValue = ChargeState.Selected;
					_batteryManagement.EmergencyCharge.CurrentValue = ChargeState.Off;
					_batteryManagement.ChargeAlgorithm = ChargeAlgorithms.Quick;
					break;

				case "32":
					_batteryManagement.BalancedCharge.CurrentValue = ChargeState.Off;
					_batteryManagement.QuickCharge.CurrentValue = ChargeState.Off;
					_batteryManagement.EmergencyCharge.CurrentValue = ChargeState.Selected;
					_batteryManagement.ChargeAlgorithm = ChargeAlgorithms.Emergency;
					break;
			}
		}

		/// <summary>
		/// Expects exactly four dash-separated fields. Version is stored whenever there are four
		/// fields, but the three numbers are stored only if all of them parse. Example: "A-100-2-3"
		/// gives capacity 100, sensor 2 and scale 3. Field order is capacity, sensor, scale.
		/// </summary>
		private Boolean ParseVersion(String data)
		{
			String[] strVersion = data.Split("-".ToCharArray(), 10);
			if (strVersion.Count() == 4)
			{
				_batteryManagement.Version = strVersion[0];
				Int32 cellCapacity, voltageScaleNr, currentSensorNr;
				Boolean capacityParsed = Int32.TryParse(strVersion[1], out cellCapacity);
				Boolean sensorParsed = Int32.TryParse(strVersion[2], out currentSensorNr);
				Boolean scaleParsed = Int32.TryParse(strVersion[3], out voltageScaleNr);
				if (capacityParsed)
				{
					if (sensorParsed)
					{
						if (scaleParsed)
						{
							_batteryManagement.CellCapacity = cellCapacity;
							_batteryManagement.VoltageScaleNr = voltageScaleNr;
							_batteryManagement.CurrentSensorNr = currentSensorNr;
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// One-part settings parse and call back. A Part1 case stores its half, switches the name
		/// to Part2 and requests the second half, and the Part2 case joins both halves and calls
		/// back.
		/// </summary>
		private void ProcessReadSetting(String data)
		{
			switch (_readSettingName)
			{
				case ReadSettingNames.VoltageScaleNr:
					ParseVersion(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.CurrentSensorNr:
					ParseVersion(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.CellCapacity:
					ParseVersion(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.DischargeRestart:
					_batteryManagement.DischargeRestart = Int32.Parse(data, NumberStyles.HexNumber);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.ChargeRestart:
					_batteryManagement.ChargeRestart = Int32.Parse(data, NumberStyles.HexNumber);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.ChargingAlgorithm:
					ParseChargeAlgorithm(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.DeviceTime:
					ParseDeviceTime(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.ChargingStartTime:
					ParseChargeStartTime(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.ChargingEndTime:
					ParseChargeEndTime(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.MaxChargeCurrent:
					ParseMaxChargeCurrent(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.MinChargeCurrent:
					ParseMinChargeCurrent(data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.MinCellVoltagePart1:
					_tempPart = data;
					// The name must change before the write, so the next reply is treated as the
					// second half and not parsed as a new first half.
					_readSettingName = ReadSettingNames.MinCellVoltagePart2;
					WriteCommand(_minCellVoltageAddress2);
					break;

				case ReadSettingNames.MinCellVoltagePart2:
					ParseMinCellVoltage(_tempPart + data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.MaxCellVoltagePart1:
					_tempPart = data;
					_readSettingName = ReadSettingNames.MaxCellVoltagePart2;
					WriteCommand(_maxCellVoltageAddress2);
					break;

				case ReadSettingNames.MaxCellVoltagePart2:
					ParseMaxCellVoltage(_tempPart + data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.MinCellTemperaturePart1:
					_tempPart = data;
					_readSettingName = ReadSettingNames.MinCellTemperaturePart2;
					WriteCommand(_minCellTempAddress2);
					break;

				case ReadSettingNames.MinCellTemperaturePart2:
					ParseMinCellTemperature(_tempPart + data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.MaxCellTemperaturePart1:
					_tempPart = data;
					_readSettingName = ReadSettingNames.MaxCellTemperaturePart2;
					WriteCommand(_maxCellTempAddress2);
					break;

				case ReadSettingNames.MaxCellTemperaturePart2:
					ParseMaxCellTemperature(_tempPart + data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.BypassVoltagePart1:
					_tempPart = data;
					_readSettingName = ReadSettingNames.BypassVoltagePart2;
					WriteCommand(_bypassVoltageAddress2);
					break;

				case ReadSettingNames.BypassVoltagePart2:
					ParseBypassVoltage(_tempPart + data);
					_currentCallback(_batteryManagement, null);
					break;

				case ReadSettingNames.RechargeVoltagePart1:
					_tempPart = data;
					_readSettingName = ReadSettingNames.RechargeVoltagePart2;
					WriteCommand(_rechargeVoltageAddress2);
					break;

				case ReadSettingNames.RechargeVoltagePart2:
					ParseRechargeVoltage(_tempPart + data);
					_currentCallback(_batteryManagement, null);
					break;
			}
		}

		#endregion

		#region IDataService implementation

		/// <summary>
		/// Writes complete when the echo of the whole command text appears, through
		/// ProcessWriteCommand. Nothing in the device's answer after the echo is parsed.
		/// </summary>
		public void SetVoltMeterScale(Int32 scaleNr,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand("VOLT=" + scaleNr + "\r", callback);
		}

		public void SetCurrentSensorCapacity(Int32 currentSensorNr,
			Int32 cellCapacity,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// The "000" format pads the capacity to three digits: 50 becomes "050". Values of 1000
			// or more print in full.
			WriteCommand("SENS=" + currentSensorNr + ";AH=" + cellCapacity.ToString("000") + "\r", callback);
		}

		public void SetDischargeRestart(Int32 dischargeRestart,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// X2 gives at least two uppercase hex digits: 10 becomes "0A", so the frame is
			// "\r0A>1B0\r".
			WriteCommand("\r" + dischargeRestart.ToString("X2") + ">" + _dischargeRestartAddress + "\r", callback);
		}

		public void SetChargeRestart(Int32 chargeRestart,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand("\r" + chargeRestart.ToString("X2") + ">" + _chargeRestartAddress + "\r", callback);
		}

		public void SetChargingAlgorithm(ChargeAlgorithms chargeMode,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;

			// For an enum value not listed here, nothing is written and the callback is not
			// called, while the state stays WriteCommand.
			switch (chargeMode)
			{
				case ChargeAlgorithms.Balanced:
					WriteCommand("Q=0\r", callback);
					break;

				case ChargeAlgorithms.Quick:
					WriteCommand("Q=1\r", callback);
					break;

				case ChargeAlgorithms.Emergency:
					WriteCommand("Q=2\r", callback);
					break;
			}
		}

		/// <summary>
		/// Builds one command containing only the entries that differ from originalSettings,
		/// compared index by index. The original matrices therefore need at least as many entries
		/// as the new ones.
		/// </summary>
		public void SetCalibrationSettings(
			CalibrationSettings originalSettings,
			CalibrationSettings settings,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			String commandStr = "";

			if (settings.CurrentMeterScaleNr != originalSettings.CurrentMeterScaleNr)
			{
				commandStr = commandStr + "SCALE=" + settings.CurrentMeterScaleNr + "\r";
			}

			for (Int32 i = 0; i < settings.CurrentMatrix.Count; i++)
			{
				Int32 currentCell = settings.CurrentMatrix[i];
				if (currentCell != originalSettings.CurrentMatrix[i])
				{
					// Each entry is written as the hex value, ">", then "0" for current or "1" for
					// capacity, followed by the two-digit hex index and a space. Example:
					// CurrentMatrix[5] = 26 gives "1A>005 ". A carriage return follows each
					// changed entry whose index is a multiple of 4, such as 0, 4 or 8.
					commandStr = commandStr + currentCell.ToString("X2") + ">" +"0" + i.ToString("X2") + " ";
					if (i % 4 == 0)
					{
						commandStr = commandStr + "\r";
					}
				}
			}

			for (Int32 i = 0; i < settings.CapacityMatrix.Count; i++)
			{
				Int32 capacityCell = settings.CapacityMatrix[i];
				if (capacityCell != originalSettings.CapacityMatrix[i])
				{
					commandStr = commandStr + capacityCell.ToString("X2") + ">" + "1" + i.ToString("X2") + " ";
					if (i % 4 == 0)
					{
						commandStr = commandStr + "\r";
					}
				}
			}
			
			// If nothing changed, the callback runs at once without any write, and the state is
			// left at WriteCommand.
			if (String.IsNullOrEmpty(commandStr))
			{
				mLog.Trace("SetCalibrationSettings: nothing to write");
				callback(_batteryManagement, null);
				return;
			}
			mLog.Trace("SetCalibrationSettings: command " + commandStr);
			WriteAsyncCommand(commandStr, callback);
		}

		public void SetCurrentAnalogMeter(Int32 newValue, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// Example: 100 gives "64>I\r". The capacity meter uses the same format with "C".
			WriteCommand(newValue.ToString("X2") + ">" + "I" + "\r", callback);
		}

		public void SetCapacityAnalogMeter(Int32 newValue, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand(newValue.ToString("X2") + ">" + "C" + "\r", callback);
		}

		public void SetDeviceTime(DateTime time, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// Only hours and minutes in 24-hour form are sent: 14:05:30 gives "TR=14:05\r". The
			// start and stop times use the same format.
			WriteCommand("TR=" + time.ToString("HH:mm") + "\r", callback);
		}

		public void SetChargeStartTime(DateTime time, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand("T1=" + time.ToString("HH:mm") + "\r", callback);
		}

		public void SetChargeStopTime(DateTime time, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand("T2=" + time.ToString("HH:mm") + "\r", callback);
		}

		public void SetMaxChargeCurrent(MaxChargeCurrent maxChargeCurrent,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// Sends only the first character of the enum member's name: C60 gives "MAX=C\r".
			// Minimum current works the same way.
			WriteCommand("MAX=" + maxChargeCurrent.ToString().First() + "\r", callback);
		}

		public void SetMinChargeCurrent(MinChargeCurrent minChargeCurrent,
			Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand("MIN=" + minChargeCurrent.ToString().First() + "\r", callback);
		}

		public void SetMaxCellVoltage(Double voltage, Action<BatteryManagement, Exception> callback)
		{
			WriteVoltage("VMAX", voltage, callback);
		}

		public void SetMinCellVoltage(Double voltage, Action<BatteryManagement, Exception> callback)
		{
			WriteVoltage("VMIN", voltage, callback);
		}

		public void SetRechargeTreshold(Double voltage, Action<BatteryManagement, Exception> callback)
		{
			WriteVoltage("VCHG", voltage, callback);
		}

		public void SetByPassVoltage(Double voltage, Action<BatteryManagement, Exception> callback)
		{
			WriteVoltage("VBYP", voltage, callback);
		}

		public void SetMinCellTemperature(Int32 celsius, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// The sign is always shown with at least two digits: 5 gives "+05", -10 gives "-10", 0
			// gives "+00".
			WriteCommand("TMIN=" + celsius.ToString("+00;-00;+00") + "\r", callback);
		}

		public void SetMaxCellTemperature(Int32 celsius, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			WriteCommand("TMAX=" + celsius.ToString("+00;-00;+00") + "\r", callback);
		}

		private void WriteVoltage(String command, Double voltage, Action<BatteryManagement, Exception> callback)
		{
			_batteryManagement.State = BatteryManagementState.WriteCommand;
			// Invariant culture keeps '.' as the decimal separator whatever the machine's locale.
			// Two decimals are sent: 3.6 gives "3.60" and 3.456 gives "3.46".
			WriteCommand(command + "=" + String.Format(CultureInfo.InvariantCulture, "{0:0.00}", voltage) + "\r", callback);
		}

		#endregion


		#region Private Methods (1)

		private void OnDeviceDiscoveredEvent(Device device)
		{
			// The description must equal one of BatteryManagement.NameSignatures, and a connection
			// is started only while no device is connected.
			if (BatteryManagement.NameSignatures.Any(d => d.Equals(device.Description)))
			{
				if (_connectedDevice == null)
				{
					DeviceConnection.Connect(device, BatteryManagement.BaudRate, BatteryManagement.Latency, true);
				}
			}
		}

		private void OnDeviceConnectedEvent(Device device)
		{
			_connectedDevice = device;
		}

		/// <summary>
		/// Attaches the character handler before calling the callback stored by StartDiscovering,
		/// so replies to commands written from that callback are not missed.
		/// </summary>
		private void OnReadyToReceiveData(Device pDevice)
		{
			_batteryManagement.Connected = true;
			_lastTimeDataReceived = DateTime.Now;
			DeviceConnection.CharacterReceivedEvent += OnCharacterReceivedEvent;
			_currentCallback(_batteryManagement, null);
		}

		private void OnDeviceDisconnectedEvent(Device pDevice)
		{
			// Ignores disconnects of other devices, and all disconnects while no disconnect
			// callback is registered.
			if (_disconnectCallback == null || _connectedDevice != pDevice) return;

			_connectedDevice = null;
			DeviceConnection.CharacterReceivedEvent -= OnCharacterReceivedEvent;
			_disconnectCallback(_batteryManagement, null);
		}

		private void OnCharacterReceivedEvent(String data)
		{
			// Routes each chunk by the current state. The four read states go to
			// ProcessReadSettings, WriteCommand goes to ProcessWriteCommand, and every other state
			// goes to live-data parsing.
			if (_batteryManagement.State == BatteryManagementState.ReadingSettings
			    || _batteryManagement.State == BatteryManagementState.ReadingTime
			    || _batteryManagement.State == BatteryManagementState.ReadingSetting
			    || _batteryManagement.State == BatteryManagementState.Calibration)
			{
				ProcessReadSettings(data);
			}
			else if (_batteryManagement.State == BatteryManagementState.WriteCommand)
			{
				ProcessWriteCommand(data);
			}
			else
			{
				ProcessData(data);
			}
		}

		/// <summary>
		/// Live data is split into tokens at CR or space, and only tokens of at least 6 characters
		/// are processed. A shorter token keeps the delimiter and grows until it passes that
		/// length; a delimiter with no token before it is dropped.
		/// </summary>
		private void ProcessData(String pChar)
		{
			// Updated before parsing, so any chunk, even one made only of control characters,
			// counts as activity for the poll timer.
			_lastTimeDataReceived = DateTime.Now;
			
			foreach (Char readChar in pChar)
			{
				switch (readChar)
				{
					// Characters 8 and 12 are dropped, and character 7 writes a bell to the
					// console. None of them enters the token.
					case (Char) 8:
						//delete
						continue;
					case (Char) 12:
						break;
					case (Char) 7:
						Console.WriteLine("\u0007");
						break;

					case (Char) 13:
					case (Char) 32:
						// Example: "7ABCDE " is a 7-character token, so it is processed, and
						// because it starts with '7' while Running, the next request goes out at
						// once. "12 " is only 2 characters, so the space is kept and the token
						// keeps growing.
						if (_receivedData.Length >= 6)
						{
							_batteryManagement.ProcessData(_receivedData);
							if (_batteryManagement.State == BatteryManagementState.Running
							    && _receivedData[0] == '7')
							{
								DeviceConnection.WriteMultiChar(_sendDataChar);
							}

							_receivedData = String.Empty;
						}
						else if (_receivedData.Length > 0)
						{
							_receivedData += readChar;
						}
						break;
					default:
						_receivedData += readChar;
						break;
				}
			}
		}

		/// <summary>
		/// After the echo has been seen, a reply is complete when a chunk containing a space
		/// arrives. Only the current chunk is checked, not the whole buffer. The trimmed buffer is
		/// then passed to the handler for the current state.
		/// </summary>
		private void ProcessReadSettings(String data)
		{
			_receivedBuffer += data;
			// Searching the accumulated buffer lets an echo split across chunks still be found.
			// Removing it leaves only the reply text.
			if (_receivedBuffer.Contains(_sentCommand))
			{
				_receivedCommand = true;
				_receivedBuffer = _receivedBuffer.Replace(_sentCommand, "");
			}

			if (_receivedCommand)
			{
				if (data.Any(fChar => fChar == ' '))
				{
					if (_batteryManagement.State == BatteryManagementState.ReadingSettings)
					{
						ReadNextSetting(_receivedBuffer.Trim(), _readSettingIndex);
					}
					else if (_batteryManagement.State == BatteryManagementState.ReadingTime)
					{
						ProcessReadTime(_receivedBuffer.Trim());
					}
					else if (_batteryManagement.State == BatteryManagementState.ReadingSetting)
					{
						ProcessReadSetting(_receivedBuffer.Trim());
					}
					else if (_batteryManagement.State == BatteryManagementState.Calibration)
					{
						ReadNextCalibrationSetting(_receivedBuffer.Trim(), _readSettingIndex);
					}
				}
			}
		}

		/// <summary>
		/// The time callback is called only when the text parses. Otherwise nothing is reported.
		/// </summary>
		private void ProcessReadTime(String dateTime)
		{
			DateTime time;
			Boolean success = DateTime.TryParse(dateTime.Trim(), out time);
			if (success)
			{
				_dateTimeCallback(time, null);
			}
		}

		/// <summary>
		/// Clears the read buffer and echo flag and sets Idle. Later chunks then go to live-data
		/// parsing, and no callback is called. WriteCommand calls it directly with null arguments.
		/// </summary>
		private void OnFailureReadSettings(Object sender, ElapsedEventArgs elapsedEventArgs)
		{
			_receivedBuffer = String.Empty;
			_receivedCommand = false;
			_batteryManagement.State = BatteryManagementState.Idle;
		}

		#endregion		

	}
}
