/*
 * Holds the live readings and settings of one battery management device and decodes the
 * six-character status messages it sends. ProcessData reads the first hex digit as a segment
 * number and hands the remaining five characters to one decoder per segment. Each decoder parses
 * fixed-position hex fields and writes them into shared parameter objects or flag properties. The
 * properties with backing fields raise a change notification only when the value differs. State
 * and Connected also push their new value into the seven numeric parameters, so those objects must
 * exist before either changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalaSoft.MvvmLight;

namespace _LORLALORCore.Model
{
    /// <summary>
    /// Derives from ObservableObject for RaisePropertyChanged; the lambda form takes the property
    /// name from the expression.
    /// </summary>
    public class BatteryManagement : ObservableObject
    {
        public const int BaudRate = 2400;
        public const int Latency = 16;

        private string _version;
        private bool _connected;
        private bool _engineRunning;
        /// <summary>
        /// Last sensor number read from a segment 0 message; ProcessTotalCurrent uses it to pick
        /// the TotalCurrent range.
        /// </summary>
        private int _currentSensorNr;
        private DoubleParameter _totalCurrent;
        private KeyDoubleParameter _minVoltageCell;
        private KeyDoubleParameter _maxVoltageCell;
        private KeyDoubleParameter _minTempCell;
        private KeyDoubleParameter _maxTempCell;
        private DoubleParameter _totalVoltage;
        /// <summary>
        /// NrCells and VoltageScaleNr are filled only by ProcessOther, and ResetModel leaves both
        /// as they are.
        /// </summary>
        private int _nrCells;
        private int _voltageScaleNr;
        private DoubleParameter _totalCapacity;
        private bool _lightError;
        private bool _lightHigh;
        private bool _lightLow;
        private bool _plugged;
        private ChargeParameter _balancedCharge;
        private ChargeParameter _quickCharge;
        private ChargeParameter _emergencyCharge;
        private int _cellCapacity;
        private DateTime _deviceTime;
        private DateTime _chargeStartTime;
        private DateTime _chargeStopTime;
        private MaxChargeCurrent _maxChargeCurrent;
        private BatteryManagementState _state;
        private MinChargeCurrent _minChargeCurrent;
        private double _minCellVoltage;
        private double _maxCellVoltage;
        private double _bypassVoltage;
        private double _rechargeTreshold;
        private int _maxCellTemperature;
        private int _minCellTemperature;
        private int _dischargeRestart;
        private int _chargeRestart;
        private ChargeAlgorithms _chargeAlgorithm;

        /// <summary>
        /// Static, so one list is shared by every instance rather than held per device.
        /// </summary>
        public static List<string> NameSignatures = new List<string>();

        public BatteryManagement(EProductType productType)
        {
            // GetType() returns the runtime type, so a subclass's properties are included; the
            // array is taken once here and never refreshed.
            Properties = GetType().GetProperties();
            ProductType = productType;
            State = BatteryManagementState.Idle;
            // A fresh CalibrationSettings comes with two 51-slot zero lists;
            // OriginalCalibrationSettings is not set here and stays null.
            CalibrationSettings = new CalibrationSettings();

            // The input range is symmetric around zero because ProcessTotalCurrent applies the
            // sign before calling SetInputValue. The -400..400 output range matches the case 4
            // scale chosen there.
            TotalCurrent = new DoubleParameter
            {
                Name = "TotalCurrent",
                DefaultValue = 0.0,
                MinInputValue = -297.0,
                MaxInputValue = 297.0,
                MinValue = -400.0,
                MaxValue = 400.0
            };

            // Input runs from 0 to 0x3FFFF (262143) against values 0 to 1310.7;
            // ProcessTotalVoltage reads all five message characters as one hex number.
            TotalVoltage = new DoubleParameter
            {
                DefaultValue = 0.0,
                Name = "TotalVoltage",
                MinInputValue = ParseHex("00000"),
                MaxInputValue = ParseHex("3FFFF"),
                MinValue = 0.0,
                MaxValue = 1310.7
            };

            // 0x00 to 0x64 is 0 to 100, so input and value share one scale. DefaultValue is not
            // set here, unlike TotalCurrent and TotalVoltage.
            TotalCapacity = new DoubleParameter
            {
                Name = "TotalCapacity",
                MinInputValue = ParseHex("00"),
                MaxInputValue = ParseHex("64"),
                MinValue = 0.0,
                MaxValue = 100.0
            };

            // Input 0 to 0x3FF (1023) against 0 to 5.115. Segment 1 and 2 messages reach the two
            // cell voltage parameters through DataUpdate, not through SetInputValue.
            MinVoltageCell = new KeyDoubleParameter
            {
                Name = "MinVoltageCell",
                Nr = 0,
                MinInputValue = ParseHex("000"),
                MaxInputValue = ParseHex("3FF"),
                MinValue = 0.0,
                MaxValue = 5.115
            };

            MaxVoltageCell = new KeyDoubleParameter
            {
                Name = "MaxVoltageCell",
                Nr = 0,
                MinInputValue = ParseHex("000"),
                MaxInputValue = ParseHex("3FF"),
                MinValue = 0.0,
                MaxValue = 5.115
            };


            // Input bounds 0x0E2 to 0x163 (226 to 355) against -45 to 85. ProcessTemperature
            // writes CurrentValue directly as the raw reading minus 271 rather than through
            // SetInputValue.
            MinTempCell = new KeyDoubleParameter
            {
                Name = "MinTempCell",
                Nr = 0,
                MinInputValue = ParseHex("0E2"),
                MaxInputValue = ParseHex("163"),
                MinValue = -45.0,
                MaxValue = 85.0
            };

            MaxTempCell = new KeyDoubleParameter
            {
                Name = "MaxTempCell",
                Nr = 0,
                MinInputValue = ParseHex("0E2"),
                MaxInputValue = ParseHex("163"),
                MinValue = -45.0,
                MaxValue = 85.0
            };

            // All three charge modes start Off; only ProcessLights changes them afterwards.
            BalancedCharge = new ChargeParameter
            {
                Name = "BalancedCharge",
                DefaultValue = ChargeState.Off
            };

            QuickCharge = new ChargeParameter
            {
                Name = "QuickCharge",
                DefaultValue = ChargeState.Off
            };

            EmergencyCharge = new ChargeParameter
            {
                Name = "EmergencyCharge",
                DefaultValue = ChargeState.Off
            };
        }

        /// <summary>
        /// Throws FormatException on non-hex text and parses with the current culture; the
        /// constructor uses it only on constant strings.
        /// </summary>
        private int ParseHex(string hex)
        {
            return int.Parse(hex, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Returns false with newValue 0 on bad input, which lets every decoder drop a malformed
        /// field instead of throwing.
        /// </summary>
        private bool ParseHex(string hex, out int newValue)
        {
            return int.TryParse(hex, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out newValue);
        }

        /// <summary>
        /// The device and clock fields and CurrentSensorNr are left untouched here.
        /// </summary>
        public void ResetModel()
        {
            // Only CurrentValue is restored. TotalCurrent keeps the MinValue and MaxValue from the
            // last current message, and the Nr of each cell parameter keeps the last sensor
            // number.
            TotalCurrent.CurrentValue = TotalCurrent.DefaultValue;
            TotalVoltage.CurrentValue = TotalVoltage.DefaultValue;
            TotalCapacity.CurrentValue = TotalCapacity.DefaultValue;

            MinVoltageCell.CurrentValue = MinVoltageCell.DefaultValue;
            MaxVoltageCell.CurrentValue = MaxVoltageCell.DefaultValue;

            MinTempCell.CurrentValue = MinTempCell.DefaultValue;
            MaxTempCell.CurrentValue = MaxTempCell.DefaultValue;

            BalancedCharge.CurrentValue = BalancedCharge.DefaultValue;
            QuickCharge.CurrentValue = QuickCharge.DefaultValue;
            EmergencyCharge.CurrentValue = EmergencyCharge.DefaultValue;

            // Each flag setter raises a notification only if the flag was true before.
            LightError = false;
            LightHigh = false;
            LightLow = false;
            Plugged = false;
        }

        /// <summary>
        /// Expects exactly six characters. Example "02+0FA": the first digit 0 selects segment 0
        /// and "2+0FA" goes to ProcessTotalCurrent. Any other length, a non-hex first character, or
        /// segments 9 to F are ignored without error; a null string throws on Length.
        /// </summary>
        public void ProcessData(string data)
        {
            if (data.Length != 6) return;
            int segment;
            // A null provider means the current culture; one hex digit yields 0 to 15.
            var succeed = int.TryParse(data.Substring(0, 1), NumberStyles.HexNumber, null, out segment);

            if (succeed)
            {
                var value = data.Substring(1, data.Length - 1);
                if (value.Length != 5) return;
                switch (segment)
                {
                    case 0:
                        ProcessTotalCurrent(value);
                        break;
                    case 1:
                        // The whole five-character field is handed to the parameter's own
                        // DataUpdate to decode.
                        MinVoltageCell.DataUpdate(value);
                        break;
                    case 2:
                        MaxVoltageCell.DataUpdate(value);
                        break;
                    case 3:
                        // true targets MinTempCell, false targets MaxTempCell.
                        ProcessTemperature(value, true);
                        break;
                    case 4:
                        ProcessTemperature(value, false);
                        break;
                    case 5:
                        ProcessTotalVoltage(value);
                        break;
                    case 6:
                        ProcessOther(value);
                        break;
                    case 7:
                        ProcessLights(value);
                        break;
                    case 8:
                        ProcessTime(value);
                        break;
                }
            }
        }

        /// <summary>
        /// Layout: two hex digits of sensor number, then three hex digits of raw reading. Example
        /// message "3030FA" gives value "030FA": sensor 3, 0x0FA = 250, and 250 - 271 = -21 is
        /// stored in MinTempCell.
        /// </summary>
        private void ProcessTemperature(string value, bool isMin)
        {
            int newValue;
            int sensorNr;

            // A non-hex sensor field drops the message like a non-hex temperature.
            if (!ParseHex(value.Substring(0, 2), out sensorNr)) return;

            var succeed = ParseHex(value.Substring(2, 3), out newValue);

            if (!succeed) return;

            if (isMin)
            {
                // Nr is written before CurrentValue, so a handler reacting to CurrentValue already
                // reads the matching sensor number.
                MinTempCell.Nr = sensorNr;
                MinTempCell.CurrentValue = (newValue - 271);
            }
            else
            {
                MaxTempCell.Nr = sensorNr;
                MaxTempCell.CurrentValue = (newValue - 271);
            }
        }

        /// <summary>
        /// Decodes the current message. Value layout: one hex digit for the sensor number, a sign
        /// character, then three hex digits of magnitude. Example: "2+0FA" sets sensor 2 (range
        /// ±200) and input +250.
        /// </summary>
        private void ProcessTotalCurrent(string value)
        {
            int currentSensorNr;

            // On a parse failure the early return keeps CurrentSensorNr unchanged.
            var succeed = ParseHex(value.Substring(0, 1), out currentSensorNr);

            if (!succeed) return;

            CurrentSensorNr = currentSensorNr;

            // Sensor numbers other than 1, 2 and 4 leave the range as it was, which starts at ±400
            // from the constructor. The range is switched before the magnitude is applied, so
            // SetInputValue runs with the bounds for this sensor.
            switch (CurrentSensorNr)
            {
                case 1:
                    TotalCurrent.MinValue = -100.0;
                    TotalCurrent.MaxValue = 100.0;
                    break;
                case 2:
                    TotalCurrent.MinValue = -200.0;
                    TotalCurrent.MaxValue = 200.0;
                    break;
                case 4:
                    TotalCurrent.MinValue = -400.0;
                    TotalCurrent.MaxValue = 400.0;
                    break;

            }
            // Only '+' counts as positive; any other character, such as '-' or a space, makes the
            // value negative. Example "2-0FA" gives -250.
            var signum = value.Substring(1, 1);

            int newValue;

            succeed = ParseHex(value.Substring(2, 3), out newValue);

            if (succeed)
            {
                // The sign is applied here, which is why the input bounds are symmetric around
                // zero.
                TotalCurrent.SetInputValue((signum == "+" ? newValue : -1 * newValue));
            }
        }

        /// <summary>
        /// All five characters form one hex number from 0 to 0xFFFFF. Example "0C350" is 50000.
        /// </summary>
        private void ProcessTotalVoltage(string value)
        {
            int newValue;

            var succeed = ParseHex(value.Substring(0, 5), out newValue);

            if (succeed)
            {
                TotalVoltage.SetInputValue(newValue);
            }
        }

        /// <summary>
        /// Three independent fields: cell count in two hex digits, voltage scale in one, capacity
        /// in two. A bad field skips only itself. Example "10132": 16 cells, scale 1, capacity 0x32
        /// = 50.
        /// </summary>
        private void ProcessOther(string value)
        {
            int newValue;

            // Same parse as ParseHex(string, out int), written out in full.
            var succeed = int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out newValue);

            if (succeed)
            {
                NrCells = newValue;
            }

            succeed = int.TryParse(value.Substring(2, 1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out newValue);

            if (succeed)
            {
                VoltageScaleNr = newValue;
            }

            succeed = ParseHex(value.Substring(3, 2), out newValue);

            if (succeed)
            {
                TotalCapacity.SetInputValue(newValue);
            }
        }

        /// <summary>
        /// Layout: four flag characters, then one hex charge mode. Example "01003": LightHigh true,
        /// the other three flags false, and mode 3 sets BalancedCharge On.
        /// </summary>
        private void ProcessLights(string value)
        {
            // Only '1' counts as true and every other character clears the flag, so all four flags
            // update on each message.
            LightError = value[0] == '1';
            LightHigh = value[1] == '1';
            LightLow = value[2] == '1';
            Plugged = value[3] == '1';

            // A non-hex fifth character drops the charge mode alone; the four lights are kept.
            int chargeMode;
            if (!ParseHex(value.Substring(4, 1), out chargeMode)) return;

            // Modes 5 to F match no case and leave the three charge states as they were. Each
            // handled case sets all three, so exactly one ends up not Off. Because ChargeParameter
            // raises on every assignment, all three notify even when unchanged.
            switch (chargeMode)
            {
                case 0:
                    QuickCharge.CurrentValue = ChargeState.Selected;
                    BalancedCharge.CurrentValue = ChargeState.Off;
                    EmergencyCharge.CurrentValue = ChargeState.Off;
                    break;
                case 1:
                    QuickCharge.CurrentValue = ChargeState.On;
                    BalancedCharge.CurrentValue = ChargeState.Off;
                    EmergencyCharge.CurrentValue = ChargeState.Off;
                    break;
                case 2:
                    QuickCharge.CurrentValue = ChargeState.Off;
                    BalancedCharge.CurrentValue = ChargeState.Selected;
                    EmergencyCharge.CurrentValue = ChargeState.Off;
                    break;
                case 3:
                    QuickCharge.CurrentValue = ChargeState.Off;
                    BalancedCharge.CurrentValue = ChargeState.On;
                    EmergencyCharge.CurrentValue = ChargeState.Off;
                    break;
                case 4:
                    QuickCharge.CurrentValue = ChargeState.Off;
                    BalancedCharge.CurrentValue = ChargeState.Off;
                    EmergencyCharge.CurrentValue = ChargeState.On;
                    break;
            }
        }

        /// <summary>
        /// The first four characters are decimal HHMM. The fifth character is ignored. Non-digits
        /// and an out-of-range time such as 25:00 are skipped.
        /// </summary>
        private void ProcessTime(string value)
        {
            // Example "14305" gives hours 14 and minutes 30, which become "14:30".
            int hours, min;
            if (!int.TryParse(value.Substring(0, 2), out hours) || !int.TryParse(value.Substring(2, 2), out min)) return;
            DateTime newValue;
            // A time-only string parses to that time on the current date with zero seconds, so the
            // date part of DeviceTime is the day of parsing.
            var success = DateTime.TryParse(hours + ":" + min, out newValue);
            if (success)
            {
                DeviceTime = newValue;
            }
        }

        /// <summary>
        /// Only Running counts as running; Idle and every other state clear the flag. It writes
        /// through the backing fields, so the seven numeric parameters must already be assigned.
        /// The three charge parameters are left out.
        /// </summary>
        private void SetIsRunning(BatteryManagementState state)
        {
            var isRunning = state == BatteryManagementState.Running;
            _totalCurrent.IsRunning = isRunning;
            _minVoltageCell.IsRunning = isRunning;
            _maxVoltageCell.IsRunning = isRunning;
            _minTempCell.IsRunning = isRunning;
            _maxTempCell.IsRunning = isRunning;
            _totalVoltage.IsRunning = isRunning;
            _totalCapacity.IsRunning = isRunning;
        }

        /// <summary>
        /// Writes through the backing fields like SetIsRunning and covers the same seven
        /// parameters.
        /// </summary>
        private void SetIsConnected(bool connected)
        {
            _totalCurrent.IsConnected = connected;
            _minVoltageCell.IsConnected = connected;
            _maxVoltageCell.IsConnected = connected;
            _minTempCell.IsConnected = connected;
            _maxTempCell.IsConnected = connected;
            _totalVoltage.IsConnected = connected;
            _totalCapacity.IsConnected = connected;
        }


        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public EProductType ProductType { get; private set; }
        public DateTime LastSyncedDeviceTime { get; set; }
        /// <summary>
        /// These three are plain auto-properties, so replacing them raises no change notification,
        /// unlike the backed properties below.
        /// </summary>
        public CalibrationSettings CalibrationSettings { get; set; }
        public CalibrationSettings OriginalCalibrationSettings { get; set; }

        public BatteryManagementState State
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                // The parameters are updated before the notification, so State handlers already
                // read the new running flag.
                SetIsRunning(value);
                RaisePropertyChanged(() => State);
            }
        }

        public System.Reflection.PropertyInfo[] Properties { get; set; }

        public bool EngineRunning
        {
            get { return _engineRunning;}
            set
            {
                if (_engineRunning == value) return;
                _engineRunning = value;
                RaisePropertyChanged(() => EngineRunning);
            }
        }

        public bool Connected
        {
            get { return _connected; }
            set
            {
                if (_connected == value) return;
                _connected = value;
                // The parameters get the new flag before Connected handlers run.
                SetIsConnected(value);
                RaisePropertyChanged(() => Connected);
            }
        }

        public string Version
        {
            get { return _version;}
            set
            {
                if (_version == value) return;
                _version = value;
                RaisePropertyChanged(() => Version);
            }
        }

        public int CurrentSensorNr
        {
            get { return _currentSensorNr; }
            set
            {
                if (_currentSensorNr == value) return;
                _currentSensorNr = value;
                RaisePropertyChanged(() => CurrentSensorNr);
            }
        }

        public int CellCapacity
        {
            get { return _cellCapacity; }
            set
            {
                if (_cellCapacity == value) return;
                // The equality check runs first, so setting 0 while the field still holds its
                // initial 0 returns without throwing. Any other value outside 1 to 999 throws and
                // leaves the field unchanged.
                if (value < 1 || value > 999)
                    throw new Exception("Invalid value in cell capacity (range: 001-999 Ahrs): " + value);
                _cellCapacity = value;
                RaisePropertyChanged(()=>CellCapacity);
            }
        }

        public DoubleParameter TotalCurrent
        {
            get { return _totalCurrent; }
            set
            {
                // Reference comparison. A replacement object keeps its own running and connected
                // flags until State or Connected next changes.
                if (_totalCurrent == value) return;
                _totalCurrent = value;
                RaisePropertyChanged(() => TotalCurrent);
            }
        }

        /// <summary>
        /// Written by ProcessTime from segment 8 messages.
        /// </summary>
        public DateTime DeviceTime
        {
            get { return _deviceTime; }
            set
            {
                if (_deviceTime == value) return;
                _deviceTime = value;
                RaisePropertyChanged(() => DeviceTime);
            }

        }

        public DateTime ChargeStartTime
        {
            get { return _chargeStartTime;}
            set
            {
                if (_chargeStartTime == value) return;
                _chargeStartTime = value;
                RaisePropertyChanged(() => ChargeStartTime);
            }
        }
     
        public DateTime ChargeStopTime
        {
            get { return _chargeStopTime; }
            set
            {
                if (_chargeStopTime == value) return;
                _chargeStopTime = value;
                RaisePropertyChanged(() => ChargeStopTime);
            }
        }

        public MaxChargeCurrent MaxChargeCurrent
        {
            get { return _maxChargeCurrent; }
            set
            {
                if (_maxChargeCurrent == value) return;
                _maxChargeCurrent = value;
                RaisePropertyChanged(()=>MaxChargeCurrent);
            }
        }

        public MinChargeCurrent MinChargeCurrent
        {
            get { return _minChargeCurrent; }
            set
            {
                if (_minChargeCurrent == value) return;
                _minChargeCurrent = value;
                RaisePropertyChanged(() => MinChargeCurrent);
            }
        }

        public double MinCellVoltage
        {
            get
            {
                return _minCellVoltage;
            }
            set
            {
                // Exact double comparison; any difference at all, however small, raises a
                // notification.
                if (_minCellVoltage == value) return;
                _minCellVoltage = value;
                RaisePropertyChanged(() => MinCellVoltage);
            }
        }

        public double MaxCellVoltage
        {
            get
            {
                return _maxCellVoltage;
            }
            set
            {
                if (_maxCellVoltage == value) return;
                _maxCellVoltage = value;
                RaisePropertyChanged(() => MaxCellVoltage);
            }
        }

        public double BypassVoltage
        {
            get
            {
                return _bypassVoltage;
            }
            set
            {
                if (_bypassVoltage == value) return;
                _bypassVoltage = value;
                RaisePropertyChanged(() => BypassVoltage);
            }
        }

        public double RechargeTreshold
        {
            get
            {
                return _rechargeTreshold;
            }
            set
            {
                if (_rechargeTreshold == value) return;
                _rechargeTreshold = value;
                RaisePropertyChanged(() => RechargeTreshold);
            }
        }

        public int MaxCellTemperature
        {
            get
            {
                return _maxCellTemperature;
            }
            set
            {
                if (_maxCellTemperature == value) return;
                _maxCellTemperature = value;
                RaisePropertyChanged(() => MaxCellTemperature);
            }
        }

        public int MinCellTemperature
        {
            get
            {
                return _minCellTemperature;
            }
            set
            {
                if (_minCellTemperature == value) return;
                _minCellTemperature = value;
                RaisePropertyChanged(() => MinCellTemperature);
            }
        }

        public int DischargeRestart
        {
            get
            {
                return _dischargeRestart;
            }
            set
            {
                if (_dischargeRestart == value) return;
                _dischargeRestart = value;
                RaisePropertyChanged(() => DischargeRestart);
            }
        }

        public int ChargeRestart
        {
            get
            {
                return _chargeRestart;
            }
            set
            {
                if (_chargeRestart == value) return;
                _chargeRestart = value;
                RaisePropertyChanged(() => ChargeRestart);
            }
        }

        /// <summary>
        /// Set by ProcessLights and cleared by ResetModel.
        /// </summary>
        public bool LightError
        {
            get { return _lightError; }
            set
            {
                if (_lightError == value) return;
                _lightError = value;
                RaisePropertyChanged(() => LightError);
            }
        }

        public bool LightHigh
        {
            get { return _lightHigh; }
            set
            {
                if (_lightHigh == value) return;
                _lightHigh = value;
                RaisePropertyChanged(() => LightHigh);
            }
        }

        public bool LightLow
        {
            get { return _lightLow; }
            set
            {
                if (_lightLow == value) return;
                _lightLow = value;
                RaisePropertyChanged(() => LightLow);
            }
        }

        public bool Plugged
        {
            get { return _plugged; }
            set
            {
                if (_plugged == value) return;
                _plugged = value;
                RaisePropertyChanged(() => Plugged);
            }
        }

        public ChargeAlgorithms ChargeAlgorithm
        {
            get
            {
                return _chargeAlgorithm;
            }
            set
            {
                if (_chargeAlgorithm == value) return;
                _chargeAlgorithm = value;
                RaisePropertyChanged(()=>ChargeAlgorithm);
            }
        }

        public ChargeParameter BalancedCharge
        {
            get { return _balancedCharge; }
            set
            {
                if (_balancedCharge == value) return;
                _balancedCharge = value;
                RaisePropertyChanged(() => BalancedCharge);
            }
        }

        public ChargeParameter QuickCharge
        {
            get { return _quickCharge; }
            set
            {
                if (_quickCharge == value) return;
                _quickCharge = value;
                RaisePropertyChanged(() => QuickCharge);
            }
        }

        public ChargeParameter EmergencyCharge
        {
            get { return _emergencyCharge;}
            set
            {
                if (_emergencyCharge == value) return;
                _emergencyCharge = value;
                RaisePropertyChanged(() => EmergencyCharge);
            }
        }

        /// <summary>
        /// Raw two-digit hex value from ProcessOther, so 0 to 255.
        /// </summary>
        public int NrCells
        {
            get { return _nrCells; }
            set
            {
                if (_nrCells == value) return;
                _nrCells = value;
                RaisePropertyChanged(() => NrCells);
            }
        }

        /// <summary>
        /// One hex digit from ProcessOther, so 0 to 15.
        /// </summary>
        public int VoltageScaleNr
        {
            get { return _voltageScaleNr; }
            set
            {
                if (_voltageScaleNr == value) return;
                _voltageScaleNr = value;
                RaisePropertyChanged(() => VoltageScaleNr);
            }
        }

        public DoubleParameter TotalCapacity
        {
            get { return _totalCapacity; }
            set
            {
                if (_totalCapacity == value) return;
                _totalCapacity = value;
                RaisePropertyChanged(() => TotalCapacity);
            }
        }

        public KeyDoubleParameter MinVoltageCell
        {
            get { return _minVoltageCell; }
            set
            {
                if (_minVoltageCell == value) return;
                _minVoltageCell = value;
                RaisePropertyChanged(() => MinVoltageCell);
            }
        }

        public KeyDoubleParameter MaxVoltageCell
        {
            get { return _maxVoltageCell; }
            set
            {
                if (_maxVoltageCell == value) return;
                _maxVoltageCell = value;
                RaisePropertyChanged(() => MaxVoltageCell);
            }
        }

        public KeyDoubleParameter MinTempCell
        {
            get { return _minTempCell; }
            set
            {
                if (_minTempCell == value) return;
                _minTempCell = value;
                RaisePropertyChanged(() => MinTempCell);
            }
        }
        
        public KeyDoubleParameter MaxTempCell
        {
            get { return _maxTempCell; }
            set
            {
                if (_maxTempCell == value) return;
                _maxTempCell = value;
                RaisePropertyChanged(() => MaxTempCell);
            }
        }

        public DoubleParameter TotalVoltage
        {
            get { return _totalVoltage; }
            set
            {
                if (_totalVoltage == value) return;
                _totalVoltage = value;
                RaisePropertyChanged(() => TotalVoltage);
            }
        }
    }
}
