/*
 * Backs a calibration screen for a BatteryManagement model. It mirrors the model's calibration
 * values, turns current-meter scale labels into scale numbers, and sends analog meter values and
 * full calibration writes through IDataService. Assigning BatteryManagement subscribes
 * OnCalibrationSettingsPropertyChanged to the model and to its CalibrationSettings, and that
 * handler copies each reported change by reflection into the same-named writable property here.
 * ReadSettings loads the scale labels for the model's sensor, and SaveSettings recomputes matrices
 * and writes CalibrationSettings against OriginalCalibrationSettings. Most members dereference
 * BatteryManagement directly, so it must be assigned before they are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BMS.ViewModel
{
    /// <summary>
    /// State flows in two directions: model events are copied into the view model's properties, and
    /// the setters push edits back to the model or to the device through the data service.
    /// </summary>
    public class CalibrationSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Public properties of the runtime type, cached once. The change handler scans this array
        /// for the reported property name, so a subclass's public properties take part in the
        /// matching too.
        /// </summary>
        protected PropertyInfo[] _properties;

        /// <summary>
        /// Label suffixes shared by the scale lists and by the switch in the CurrentMeterScaleText
        /// setter. Because they are const, a concatenation such as "25A" + _nonRegenText is a
        /// compile-time constant and may serve as a case label, and both places build identical
        /// strings.
        /// </summary>
        private const String _nonRegenText = " (excl. regen. current)";
        /// <summary>
        /// Suffix used only for the OffGrid lists, which have no regenerative variants.
        /// </summary>
        private const String _nonRegenOffGridText = " (eff. consumed current)";
        private const String _regenText = " (incl. regen. current)";

        // -----------------------------------------------------------------------
        // Data access layer reference
        // -----------------------------------------------------------------------

        IDataService _dataService;

        /// <summary>
        /// Only BMS and OffGrid fill the scale lists. For any other product type they stay null,
        /// and CurrentMeterScaleText and CurrentSensorNr then have nothing to index or copy.
        /// </summary>
        public CalibrationSettingsViewModel(IDataService dataService)
        {
            // Taken before any event subscription exists, so the array is ready before the first
            // model change can arrive.
            _properties = GetType().GetProperties();

            _dataService = dataService;
            // The commands wrap the public methods directly, and neither one is given a
            // can-execute condition.
            ReadCommand = new RelayCommand(ReadSettings);
            SaveCommand = new RelayCommand(SaveSettings);

            // Only the two product types below assign the scale lists. Every other type falls
            // through with no default branch.
            switch (App.ProductType)
            {
                // BMS offers ten scales per sensor. Positions 0 to 4 exclude regenerative
                // current and 5 to 9 include it. A scale's position in its list is the
                // CurrentMeterScaleNr stored for it, so the order here must match the numbers
                // assigned in the CurrentMeterScaleText setter.
                case EProductType.BMS:
                    CurrentMeterScales100 = new List<String>
                    {
                        "25A" + _nonRegenText,
                        "50A" + _nonRegenText,
                        "75A" + _nonRegenText,
                        "100A" + _nonRegenText,
                        "125A" + _nonRegenText,
                        "25A" + _regenText,
                        "50A" + _regenText,
                        "75A" + _regenText,
                        "100A" + _regenText,
                        "125A" + _regenText,
                    };
                    CurrentMeterScales200 = new List<String>
                    {
                        "50A" + _nonRegenText,
                        "100A" + _nonRegenText,
                        "150A" + _nonRegenText,
                        "200A" + _nonRegenText,
                        "250A" + _nonRegenText,
                        "50A" + _regenText,
                        "100A" + _regenText,
                        "150A" + _regenText,
                        "200A" + _regenText,
                        "250A" + _regenText,
                    };
                    CurrentMeterScales400 = new List<String>
                    {
                        "100A" + _nonRegenText,
                        "200A" + _nonRegenText,
                        "300A" + _nonRegenText,
                        "400A" + _nonRegenText,
                        "500A" + _nonRegenText,
                        "100A" + _regenText,
                        "200A" + _regenText,
                        "300A" + _regenText,
                        "400A" + _regenText,
                        "500A" + _regenText,
                    };
                    break;
                // OffGrid has no regenerative variants, so only positions 0 to 4 exist. A stored
                // scale number above 4 is out of range for these lists.
                case EProductType.OffGrid:
                    CurrentMeterScales100 = new List<String>
                    {
                        "25A" + _nonRegenOffGridText,
                        "50A" + _nonRegenOffGridText,
                        "75A" + _nonRegenOffGridText,
                        "100A" + _nonRegenOffGridText,
                        "125A" + _nonRegenOffGridText,
                    };
                    CurrentMeterScales200 = new List<String>
                    {
                        "50A" + _nonRegenOffGridText,
                        "100A" + _nonRegenOffGridText,
                        "150A" + _nonRegenOffGridText,
                        "200A" + _nonRegenOffGridText,
                        "250A" + _nonRegenOffGridText,
                    };

                    CurrentMeterScales400 = new List<String>
                    {
                        "100A" + _nonRegenOffGridText,
                        "200A" + _nonRegenOffGridText,
                        "300A" + _nonRegenOffGridText,
                        "400A" + _nonRegenOffGridText,
                        "500A" + _nonRegenOffGridText,
                    };
                    break;
            }

            // Created after the switch for every product type and filled only by the
            // CurrentSensorNr setter. It is an ObservableCollection, so a bound list follows its
            // Clear and Add calls without being rebound.
            CurrentMeterScales = new System.Collections.ObjectModel.ObservableCollection<string>();
        }
        // -----------------------------------------------------------------------
        // EditBatteryParameterSettins Save & cancel commands
        // -----------------------------------------------------------------------
        public RelayCommand SaveCommand
        {
            get;
            set;
        }
        public RelayCommand ReadCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true while a save is pending and back to false when that save's callback runs.
        /// </summary>
        private bool _isSavingSettings;

        /// <summary>
        /// Puts the UI into a busy, non-editable state and starts an asynchronous write. The
        /// callback restores the UI state and the model state whether the write succeeded or
        /// failed.
        /// </summary>
        public void SaveSettings()
        {
            // These flags change before the service call, so the view shows the progress message
            // and locks editing while the write is outstanding.
            IsBusy = true;
            IsErrorStatus = false;
            StatusMessage = "Writing calibration settings...";
            IsEditable = false;
            _isSavingSettings = true;
            // Derived matrices are recomputed from the current values first, so the settings
            // passed to the service include them.
            CalibrationSettings.CalculateMatrices();
         
            // apply settings to hardware
            _dataService.SetCalibrationSettings(OriginalCalibrationSettings,
                CalibrationSettings, delegate(BatteryManagement batteryManagement,
                                                                      Exception error)
            {
                // Runs when the service reports back. The UI state is restored on both the success
                // path and the error path.
                _isSavingSettings = false;
                IsBusy = false;
                IsEditable = true;
                // The model state goes back to Connected in every outcome. That re-enables the
                // Current and Capacity setters, which act only while the state is Connected.
                BatteryManagement.State = BatteryManagementState.Connected;
                if (error == null)
                {
                    IsErrorStatus = false;
                    StatusMessage = String.Empty;
                    // On success, the baseline becomes the result of CalibrationSettings.Copy(),
                    // and the next SetCalibrationSettings call receives it as the original values.
                    BatteryManagement.OriginalCalibrationSettings = BatteryManagement.CalibrationSettings.Copy();
                }
                else
                {
                    IsErrorStatus = true;
                    // The exception text is shown and the baseline is left as it was, so the next
                    // save still compares against the last successful write.
                    StatusMessage = "Error writing settings: " + error.Message;
                }
            });
        }

        /// <summary>
        /// Rebuilds the scale choices for the model's current sensor and then asks the view to show
        /// the stored scale again.
        /// </summary>
        public void ReadSettings()
        {
            // The CurrentMeterScaleText and CurrentMeterScaleNr setters return early while this
            // flag is set. A write from a bound control while the list is cleared and refilled
            // therefore cannot overwrite the stored scale number.
            IsInitializing = true;
            CurrentSensorNr = BatteryManagement.CurrentSensorNr;
            IsInitializing = false;
            // Raised after the flag is cleared, so the view re-reads the label for the stored
            // number from the newly filled list.
            RaisePropertyChanged(() => CurrentMeterScaleText);
        }
        public void CancelSaveSettings()
        { 
             
        }    

        // -----------------------------------------------------------------------
        // BatteryManagement model
        // -----------------------------------------------------------------------
        private BatteryManagement _batteryManagement;

        /// <summary>
        /// Setting this swaps the model that feeds this view model. The setter expects a non-null
        /// value, because it subscribes to the new instance right away.
        /// </summary>
        public BatteryManagement BatteryManagement
        {
            get { return _batteryManagement; }
            set
            {
                // referenz kopie
                if (value == _batteryManagement)
                {
                    // A reference to the same instance returns here. Subscribing again would run
                    // the handler twice for each change.
                    return;
                }
                // unregister events in model
                if (_batteryManagement != null)
                {
                    // The previous model and its settings are detached first, so they stop pushing
                    // values into this view model.
                    _batteryManagement.PropertyChanged -= OnCalibrationSettingsPropertyChanged;
                    _batteryManagement.CalibrationSettings.PropertyChanged -=
                        OnCalibrationSettingsPropertyChanged;
                }
                // The new value is dereferenced right after this assignment, so assigning null
                // throws here.
                _batteryManagement = value;
                // register events in model
                _batteryManagement.PropertyChanged += OnCalibrationSettingsPropertyChanged;
                // The subscription is made on the CalibrationSettings instance that the model
                // holds at this moment.
                _batteryManagement.CalibrationSettings.PropertyChanged += OnCalibrationSettingsPropertyChanged;
            }
        }


        /// <summary>
        /// Reads through BatteryManagement on every access rather than caching, so it always
        /// reflects the model's current settings object.
        /// </summary>
        private CalibrationSettings CalibrationSettings
        {
            get { return BatteryManagement.CalibrationSettings; }
        }

        /// <summary>
        /// The baseline passed to SetCalibrationSettings. A successful save replaces it.
        /// </summary>
        private CalibrationSettings OriginalCalibrationSettings
        {
            get { return BatteryManagement.OriginalCalibrationSettings; }
        }

        // -----------------------------------------------------------------------
        // Current meter properties
        // -----------------------------------------------------------------------

        public System.Collections.ObjectModel.ObservableCollection<String> CurrentMeterScales
        {
            // The choices currently offered to the view. Its contents come from one of the three
            // sensor lists below.
            get; private set;
        }

        /// <summary>
        /// Assigned only in the constructor, according to the product type. The private setter
        /// keeps code outside the class from replacing it.
        /// </summary>
        public List<String> CurrentMeterScales100
        {
            get; private set;
        }
        public List<String> CurrentMeterScales200
        {
            get; private set;
        }
        public List<String> CurrentMeterScales400
        {
            get; private set;
        }

        // -----------------------------------------------------------------------
        // UI State
        // -----------------------------------------------------------------------

        public bool IsInitializing
        {
            // A plain flag with no change notification. ReadSettings sets it around the
            // repopulation of the scale list.
            get; set;
        }


        /// <summary>
        /// The stored editable flag. The getter ignores it while disconnected.
        /// </summary>
        private bool _isEditable;


        public bool IsEditable
        {
            // Returns false whenever the model is not connected, whatever was last assigned. The
            // stored flag only matters while connected.
            get { if (!Connected)
                return false; 
                return _isEditable; 
            }

            set
            {
                // A change notification goes out only when the stored flag actually changes.
                if (_isEditable == value)
                {
                    return;
                }

                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        public bool Connected
        {
            get
            {
                // A missing model counts as not connected, so IsEditable also reads false before a
                // model is assigned.
                if (BatteryManagement == null) { return false; }
                return BatteryManagement.Connected;
            }
            // The incoming value is ignored, because both getters derive from the model. When the
            // change handler writes a Connected change here through reflection, this setter turns
            // it into notifications for Connected and IsEditable.
            private set
            {
                this.RaisePropertyChanged(() => Connected);
                this.RaisePropertyChanged(() => IsEditable);
            }
        }

        public BatteryManagementState State
        {
            get
            {
                // Reads straight from the model and throws if no model is assigned.
                return BatteryManagement.State;
            }
            set
            {
                // The assigned value is not used. The model's current state is re-read instead:
                // for example, ReadingSettings sets IsEditable to false, and Connected sets it
                // back to true.
                IsEditable = BatteryManagement.State == BatteryManagementState.Connected;
            }
        }

        public bool IsNotReadingSettings
        {
            // Derived from the model's state. True for every state except ReadingSettings.
            get { return BatteryManagement.State != BatteryManagementState.ReadingSettings; }
            set
            {
                // Setting it only re-raises the notification so that the view re-reads the derived
                // value.
                RaisePropertyChanged(() => IsNotReadingSettings);
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }

            set
            {
                // Unchanged values raise no notification. SaveSettings sets it on entry and clears
                // it in the callback.
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _isErrorStatus;

        public bool IsErrorStatus
        {
            get { return _isErrorStatus; }

            set
            {
                // Set when a save fails and cleared at the start of the next save or when a save
                // succeeds.
                if (_isErrorStatus == value)
                {
                    return;
                }

                _isErrorStatus = value;
                RaisePropertyChanged(() => IsErrorStatus);
            }
        }

        private string _statusMessage;

        public string StatusMessage
        {
            get { return _statusMessage; }

            set
            {
                // Compared with string equality, so assigning the same text again raises nothing.
                if (_statusMessage == value)
                {
                    return;
                }

                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }

        // -----------------------------------------------------------------------
        // Properties shown in ComboBoxes
        // -----------------------------------------------------------------------

        public String CurrentMeterScaleText
        {
            get
            {
                // The stored scale number indexes the list for the current sensor. It must lie
                // within that list: 0 to 9 for BMS and 0 to 4 for OffGrid. Sensor numbers other
                // than 1, 2 and 4 read from the sensor-1 list.
                switch (BatteryManagement.CurrentSensorNr)
                {
                    case 1:
                        return CurrentMeterScales100[CurrentMeterScaleNr];
                    case 2:
                        return CurrentMeterScales200[CurrentMeterScaleNr];
                    case 4:
                        return CurrentMeterScales400[CurrentMeterScaleNr];
                    default:
                        return CurrentMeterScales100[CurrentMeterScaleNr];
                }   
            }
            set
            {
                // Writes from the view during ReadSettings are discarded, so the stored scale
                // number survives while the list changes under the bound control.
                if (IsInitializing)
                {
                    return;
                }

                // A null selection, such as the one a bound control produces when its list is
                // cleared, leaves the stored number untouched.
                if (value == null)
                {
                    return;
                }
                // Stays 0 when the label, the product type or the sensor number matches no case
                // below. Such input then selects scale 0 rather than being rejected.
                int newValue=0;
                switch (App.ProductType)
                {
                    // Picks the label-to-number table for the model's sensor. Example: with BMS,
                    // sensor 4 and "300A (incl. regen. current)", newValue becomes 7, the position
                    // of that label in CurrentMeterScales400.
                    case EProductType.BMS:                        switch (BatteryManagement.CurrentSensorNr)
                        {
                            case 1:
                                switch (value)
                                {
                                    case "25A" + _nonRegenText:
                                        newValue = 0;
                                        break;
                                    case "50A" + _nonRegenText:
                                        newValue = 1;
                                        break;
                                    case "75A" + _nonRegenText:
                                        newValue = 2;
                                        break;
                                    case "100A" + _nonRegenText:
                                        newValue = 3;
                                        break;
                                    case "125A" + _nonRegenText:
                                        newValue = 4;
                                        break;
                                    case "25A" + _regenText:
                                        newValue = 5;
                                        break;
                                    case "50A" + _regenText:
                                        newValue = 6;
                                        break;
                                    case "75A" + _regenText:
                                        newValue = 7;
                                        break;
                                    case "100A" + _regenText:
                                        newValue = 8;
                                        break;
                                    case "125A" + _regenText:
                                        newValue = 9;
                                        break;
                                }
                                break;

                            case 2:
                                switch (value)
                                {
                                    case "50" + _nonRegenText:
                                        newValue = 0;
                                        break;
                                    case "100A" + _nonRegenText:
                                        newValue = 1;
                                        break;
                                    case "150A" + _nonRegenText:
                                        newValue = 2;
                                        break;
                                    case "200A" + _nonRegenText:
                                        newValue = 3;
                                        break;
                                    case "250A" + _nonRegenText:
                                        newValue = 4;
                                        break;
                                    case "50A" + _regenText:
                                        newValue = 5;
                                        break;
                                    case "100A" + _regenText:
                                        newValue = 6;
                                        break;
                                    case "150A" + _regenText:
                                        newValue = 7;
                                        break;
                                    case "200A" + _regenText:
                                        newValue = 8;
                                        break;
                                    case "250A" + _regenText:
                                        newValue = 9;
                                        break;
                                }
                                break;
                            case 4:
                                switch (value)
                                {
                                    case "100A" + _nonRegenText:
                                        newValue = 0;
                                        break;
                                    case "200A" + _nonRegenText:
                                        newValue = 1;
                                        break;
                                    case "300A" + _nonRegenText:
                                        newValue = 2;
                                        break;
                                    case "400A" + _nonRegenText:
                                        newValue = 3;
                                        break;
                                    case "500A" + _nonRegenText:
                                        newValue = 4;
                                        break;
                                    case "100A" + _regenText:
                                        newValue = 5;
                                        break;
                                    case "200A" + _regenText:
                                        newValue = 6;
                                        break;
                                    case "300A" + _regenText:
                                        newValue = 7;
                                        break;
                                    case "400A" + _regenText:
                                        newValue = 8;
                                        break;
                                    case "500A" + _regenText:
                                        newValue = 9;
                                        break;
                                }
                                break;
                        }
                        break;
                    // OffGrid tables map the five labels of each list to 0 to 4, in the same order
                    // as the lists built in the constructor.
                    case EProductType.OffGrid:
                        switch (BatteryManagement.CurrentSensorNr)
                        {
                            case 1:
                                switch (value)
                                {
                                    case "25A" + _nonRegenOffGridText:
                                        newValue = 0;
                                        break;
                                    case "50A" + _nonRegenOffGridText:
                                        newValue = 1;
                                        break;
                                    case "75A" + _nonRegenOffGridText:
                                        newValue = 2;
                                        break;
                                    case "100A" + _nonRegenOffGridText:
                                        newValue = 3;
                                        break;
                                    case "125A" + _nonRegenOffGridText:
                                        newValue = 4;
                                        break;
                                }
                                break;

                            case 2:
                                switch (value)
                                {
                                    case "50" + _nonRegenOffGridText:
                                        newValue = 0;
                                        break;
                                    case "100A" + _nonRegenOffGridText:
                                        newValue = 1;
                                        break;
                                    case "150A" + _nonRegenOffGridText:
                                        newValue = 2;
                                        break;
                                    case "200A" + _nonRegenOffGridText:
                                        newValue = 3;
                                        break;
                                    case "250A" + _nonRegenOffGridText:
                                        newValue = 4;
                                        break;
                                }
                                break;
                            case 4:
                                switch (value)
                                {
                                    case "100A" + _nonRegenOffGridText:
                                        newValue = 0;
                                        break;
                                    case "200A" + _nonRegenOffGridText:
                                        newValue = 1;
                                        break;
                                    case "300A" + _nonRegenOffGridText:
                                        newValue = 2;
                                        break;
                                    case "400A" + _nonRegenOffGridText:
                                        newValue = 3;
                                        break;
                                    case "500A" + _nonRegenOffGridText:
                                        newValue = 4;
                                        break;
                                }
                                break;
                        }
                        break;
                }
                
                // Hands the number to CurrentMeterScaleNr, which raises the notifications and
                // writes it to the settings only if it differs.
                CurrentMeterScaleNr = newValue;
            }
        }

        // -----------------------------------------------------------------------
        // Calibration settings
        // -----------------------------------------------------------------------
        public int CurrentMeterScaleNr
        {
            // The stored number lives only in CalibrationSettings. The label getter uses it as a
            // list index.
            get { return CalibrationSettings.CurrentMeterScaleNr; }
            set
            {
                // Ignored during ReadSettings, so reflection writes or UI writes made while the
                // list is rebuilt change nothing.
                if (IsInitializing)
                    return;
                
                // Both notifications go out before the equality check, so the view re-reads the
                // number and the label even when the value did not change.
                RaisePropertyChanged(() => CurrentMeterScaleNr);
                RaisePropertyChanged(() => CurrentMeterScaleText);
                // If CalibrationSettings raises a change for this name, the handler calls this
                // setter again with the same value, and this check ends that round.
                if (CalibrationSettings.CurrentMeterScaleNr == value) return;             
                CalibrationSettings.CurrentMeterScaleNr = value;
            }
        }

        /// <summary>
        /// Set-only. It refills CurrentMeterScales from the list for sensor 1, 2 or 4.
        /// </summary>
        public int CurrentSensorNr
        {
           
            set
            {
                // The list is cleared before the switch, so any other sensor number leaves it
                // empty. The label getter, by contrast, falls back to the sensor-1 list for such
                // numbers.
                CurrentMeterScales.Clear();
                switch (value)
                {
                    case 1:
                        foreach (var s in CurrentMeterScales100)
                            CurrentMeterScales.Add(s);
                        break;
                    case 2:
                        foreach (var s in CurrentMeterScales200)
                            CurrentMeterScales.Add(s);
                        break;
                    case 4:
                        foreach (var s in CurrentMeterScales400)
                            CurrentMeterScales.Add(s);
                        break;
                    default:
                        return;
                }
            }
           
        }



        public int Current0
        {
            get { return CalibrationSettings.Current0; }
            set
            {
                // While the model is in any other state the value is dropped, and the getter keeps
                // returning the old value.
                if (BatteryManagement.State != BatteryManagementState.Connected)
                {
                    return;
                }
                // Sends the value to the analog meter first. The stored setting changes only
                // inside the callback, after the device has answered.
                _dataService.SetCurrentAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // Committed only when the call succeeded and the value is new, so a failed
                    // call leaves the setting as it was.
                    if (error == null && CalibrationSettings.Current0 != value)
                    {
                        CalibrationSettings.Current0 = value;
                        RaisePropertyChanged(() => Current0);
                    }
                    // Restores Connected on both paths, so later edits to any Current or Capacity
                    // field are accepted again.
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Current25
        {
            get { return CalibrationSettings.Current25; }
            set
            {
                // Same guard as Current0: edits made while not Connected are dropped.
                if (BatteryManagement.State != BatteryManagementState.Connected)
                {
                    return;
                }
                _dataService.SetCurrentAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // The equality test also stops a repeat commit when the handler reflects this
                    // change back into the setter.
                    if (error == null && CalibrationSettings.Current25 != value)
                    {
                        CalibrationSettings.Current25 = value;
                        RaisePropertyChanged(() => Current25);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Current50
        {
            get { return CalibrationSettings.Current50; }
            set
            {
                if (BatteryManagement.State != BatteryManagementState.Connected) { return; }
                _dataService.SetCurrentAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // The setting and the notification happen together and only on success.
                    if (error == null && CalibrationSettings.Current50 != value)
                    {
                        CalibrationSettings.Current50 = value;
                        RaisePropertyChanged(() => Current50);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Current75
        {
            get { return CalibrationSettings.Current75; }
            set
            {
                if (BatteryManagement.State != BatteryManagementState.Connected) { return; }
                _dataService.SetCurrentAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // Whatever the outcome, the model returns to Connected.
                    if (error == null && CalibrationSettings.Current75 != value)
                    {
                        CalibrationSettings.Current75 = value;
                        RaisePropertyChanged(() => Current75);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Current100
        {
            get { return CalibrationSettings.Current100; }
            set
            {
                if (BatteryManagement.State != BatteryManagementState.Connected) { return; }
                _dataService.SetCurrentAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // A value that equals the stored one raises no change after the device call.
                    if (error == null && CalibrationSettings.Current100 != value)
                    {
                        CalibrationSettings.Current100 = value;
                        RaisePropertyChanged(() => Current100);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Capacity0
        {
            get { return CalibrationSettings.Capacity0; }
            set
            {
                // Unlike the other fields, the guard here wraps only the service call. The
                // notification below is raised in every state.
                if (BatteryManagement.State == BatteryManagementState.Connected)
                {
                    _dataService.SetCapacityAnalogMeter(value, delegate(BatteryManagement batteryManagement,
                        Exception error)
                    {
                        if (error == null && CalibrationSettings.Capacity0 != value)
                        {
                            CalibrationSettings.Capacity0 = value;
                            RaisePropertyChanged(() => Capacity0);
                        }
                        BatteryManagement.State = BatteryManagementState.Connected;
                    });
                }
               // Raised right after the call starts, before its callback has run. The view
               // re-reads the stored value at once, so an edit dropped while disconnected shows
               // the old value again.
               RaisePropertyChanged(() => Capacity0);
            }
        }

        public int Capacity25
        {
            get { return CalibrationSettings.Capacity25; }
            set
            {
                // Edits arriving while the model is busy or disconnected are discarded.
                if (BatteryManagement.State != BatteryManagementState.Connected)
                {
                    return;
                }
                // Capacity fields use SetCapacityAnalogMeter, whereas the Current fields use
                // SetCurrentAnalogMeter.
                _dataService.SetCapacityAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    if (error == null && CalibrationSettings.Capacity25 != value)
                    {
                        CalibrationSettings.Capacity25 = value;
                        RaisePropertyChanged(() => Capacity25);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Capacity50
        {
            get { return CalibrationSettings.Capacity50; }
            set
            {
                if (BatteryManagement.State != BatteryManagementState.Connected)
                {
                    return;
                }
                _dataService.SetCapacityAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // The setting updates only after a successful meter call.
                    if (error == null && CalibrationSettings.Capacity50 != value)
                    {
                        CalibrationSettings.Capacity50 = value;
                        RaisePropertyChanged(() => Capacity50);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Capacity75
        {
            get { return CalibrationSettings.Capacity75; }
            set
            {
                if (BatteryManagement.State != BatteryManagementState.Connected)
                {
                    return;
                }
                _dataService.SetCapacityAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // On an error the stored value and the view stay as they were, and only the
                    // model state is reset.
                    if (error == null && CalibrationSettings.Capacity75 != value)
                    {
                        CalibrationSettings.Capacity75 = value;
                        RaisePropertyChanged(() => Capacity75);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }

        public int Capacity100
        {
            get { return CalibrationSettings.Capacity100; }
            set
            {
                if (BatteryManagement.State != BatteryManagementState.Connected)
                {
                    return;
                }
                _dataService.SetCapacityAnalogMeter(value, delegate(
                    BatteryManagement batteryManagement,
                    Exception error)
                {
                    // Committing here raises CalibrationSettings' own change events, which return
                    // to the handler below.
                    if (error == null && CalibrationSettings.Capacity100 != value)
                    {
                        CalibrationSettings.Capacity100 = value;
                        RaisePropertyChanged(() => Capacity100);
                    }
                    BatteryManagement.State = BatteryManagementState.Connected;
                });
            }
        }



        /// <summary>
        /// Copies a changed model value into the same-named property here by reflection. Because it
        /// goes through this class's setters, their side effects run: for Current0 to Capacity100
        /// the value is sent to the meter again, and the callback's equality check then prevents a
        /// further commit.
        /// </summary>
        protected void OnCalibrationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The same handler serves both subscriptions, so the sender's type decides which
            // branch applies.
            var csettings = sender as CalibrationSettings;
            if (csettings != null)
            {
                foreach (var prop in _properties)
                {
                    // The names must match exactly, and this class must have a setter. CanWrite is
                    // also true for a private setter such as the one on Connected.
                    if (prop.Name == e.PropertyName && prop.CanWrite)
                    {
                        // Searches the settings' Properties collection for the same name and reads
                        // the value from the sender.
                        foreach (var sprop in csettings.Properties)
                        {
                            if (sprop.Name == prop.Name && prop.CanRead)
                            {
                                var val = sprop.GetValue(csettings, null);
                                // Writes through this class's setter, so its guards apply. For
                                // example, CurrentMeterScaleNr is skipped while IsInitializing is
                                // set.
                                prop.SetValue(this, val, null);
                            }
                        }
                    }
                }
            }

            // Model-level changes such as State or Connected reach the setters of State and
            // Connected, which only re-raise notifications or recompute IsEditable.
            var batteryManagement = sender as BatteryManagement;
            if (batteryManagement != null)
            {
                foreach (var prop in _properties)
                {
                    if (prop.Name == e.PropertyName && prop.CanWrite)
                    {
                        foreach (var sprop in batteryManagement.Properties)
                        {
                            if (sprop.Name == prop.Name && prop.CanRead)
                            {
                                // Reads the value from the sending model itself rather than from
                                // the cached BatteryManagement property.
                                var val = sprop.GetValue(batteryManagement, null);
                                prop.SetValue(this, val, null);
                            }
                        }
                    }
                }
            }
        }

        public override void Cleanup()
        {
            // Detached so the model no longer pushes values into this view model.
            if (_batteryManagement != null)
            {
                _batteryManagement.PropertyChanged -= OnCalibrationSettingsPropertyChanged;
                _batteryManagement.CalibrationSettings.PropertyChanged -= OnCalibrationSettingsPropertyChanged;
            }
            // MVVM Light's base Cleanup unregisters this instance from its messenger. It comes
            // after the model events are detached.
            base.Cleanup();
        }
    }
}
