using _LORLALORCore;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore.Model;
using _LORLALORCore.Service;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace BMS.ViewModel
{
    public class DashboardViewModel : BaseTabView
    {
        /// <summary>
        /// Pack-relative resource folder; each gauge image Uri is this prefix plus a file name.
        /// </summary>
        private const string baseGaugePath = @"/LORLALOR;component/Images/gauges/";

        /// <summary>
        /// Cached gauge view models, each filled on the first read of its property while a battery
        /// model exists and left null until then.
        /// </summary>
        private DoubleParameterViewModel _totalVoltageVm;
        private DoubleParameterViewModel _totalCapacityVm;
        private ChargeParameterViewModel _balancedVm;
        private ChargeParameterViewModel _quickChargeVm;
        private KeyDoubleParameterViewModel _minVoltageCellVm;
        private KeyDoubleParameterViewModel _maxVoltageCellVm;
        private DoubleParameterViewModel _totalCurrentVm;
        private CellTempViewModel _cellTempViewModel;
        private CellVoltagesViewModel _cellVoltagesViewModel;
        private KeyDoubleParameterViewModel _minTempCellVm;
        private KeyDoubleParameterViewModel _maxTempCellVm;

        public DashboardViewModel(IDataService dataService)
            : base(dataService)
        {
            // Captures this type's public properties once, for the reflection relay in
            // OnBatteryManagementPropertyChanged; the field is inherited.
            _properties = this.GetType().GetProperties();
        }

        /// <summary>
        /// Read-through flag. The getter reports false without a battery model. The private setter
        /// ignores its value and only raises PropertyChanged; the relay calls it by reflection when
        /// the model reports LightError.
        /// </summary>
        public bool LightError
        {
            get
            {
                if (BatteryManagement == null) return false;
                return BatteryManagement.LightError;
            }
            private set
            {
                RaisePropertyChanged(() => LightError);
            }
        }

        public bool LightHigh
        {
            get
            {
                if (BatteryManagement == null) return false;
                return BatteryManagement.LightHigh;
            }
            private set
            {
                RaisePropertyChanged(() => LightHigh);
            }
        }

        public bool LightLow
        {
            get
            {
                if (BatteryManagement == null) return false;
                return BatteryManagement.LightLow;
            }
            private set
            {
                RaisePropertyChanged(() => LightLow);
            }
        }

        public bool Plugged
        {
            get
            {
                if (BatteryManagement == null) return false;
                return BatteryManagement.Plugged;
            }
            private set
            {
                RaisePropertyChanged(() => Plugged);
            }
        }

        public ChargeParameterViewModel Balanced
        {
            get
            {
                // Without a battery model, each read returns a new view model over an empty
                // ChargeParameter, which is never cached. Once a model exists, the first read
                // wraps BatteryManagement.BalancedCharge and later reads reuse it.
                if (BatteryManagement == null) return new ChargeParameterViewModel(new ChargeParameter());
                return _balancedVm ?? (_balancedVm = new ChargeParameterViewModel(BatteryManagement.BalancedCharge));
            }
            private set
            {
                RaisePropertyChanged(() => Balanced);
            }
        }

        public ChargeParameterViewModel QuickCharge
        {
            get
            {
                if (BatteryManagement == null) return new ChargeParameterViewModel(new ChargeParameter());
                // Uses the same caching as Balanced, over BatteryManagement.QuickCharge.
                return _quickChargeVm ?? (_quickChargeVm = new ChargeParameterViewModel(BatteryManagement.QuickCharge));
            }
            private set
            {
                RaisePropertyChanged(() => QuickCharge);
            }
        }

        public int NrCells
        {
            get
            {
                if (BatteryManagement == null) return 0;
                return BatteryManagement.NrCells;
            }
            private set
            {
                RaisePropertyChanged(() => NrCells);
            }
        }

        public int CurrentSensorNr
        {
            get
            {
                if (BatteryManagement == null) return 0;
                return BatteryManagement.CurrentSensorNr;
            }
            // Public setter, also reached by the reflection relay when the model reports
            // CurrentSensorNr. The value is ignored because the getter and SetCurrentScale read
            // the model.
            set
            {
                RaisePropertyChanged(() => CurrentSensorNr);

                // Without a battery model the current gauge falls back to the -50 to 100 range.
                if (BatteryManagement == null)
                {
                    TotalCurrent.MinScaleValue = -50;
                    TotalCurrent.MaxScaleValue = 100;
                    TotalCurrent.ScaleImage = new Uri(String.Concat(baseGaugePath, "current100A.png"), UriKind.Relative);
                }
                else
                {
                    SetCurrentScale();
                }


            }
        }

        /// <summary>
        /// Maps CurrentSensorNr to the current gauge range and face: 1 gives -50 to 100, 2 gives
        /// -100 to 200, 4 gives -200 to 400, and 0, 3 or any other value falls back to -50 to 100.
        /// For example, CurrentSensorNr 2 sets MinScaleValue to -100, MaxScaleValue to 200 and the
        /// image to current200A.png.
        /// </summary>
        private void SetCurrentScale()
        {
            switch (CurrentSensorNr)
            {
                case 1:
                    TotalCurrent.MinScaleValue = -50;
                    TotalCurrent.MaxScaleValue = 100;
                    TotalCurrent.ScaleImage = new Uri(String.Concat(baseGaugePath, "current100A.png"), UriKind.Relative);
                    break;
                case 2:
                    TotalCurrent.MinScaleValue = -100;
                    TotalCurrent.MaxScaleValue = 200;
                    TotalCurrent.ScaleImage = new Uri(String.Concat(baseGaugePath, "current200A.png"), UriKind.Relative);
                    break;
                case 4:
                    TotalCurrent.MinScaleValue = -200;
                    TotalCurrent.MaxScaleValue = 400;
                    TotalCurrent.ScaleImage = new Uri(String.Concat(baseGaugePath, "current400A.png"), UriKind.Relative);
                    break;
                default:
                    TotalCurrent.MinScaleValue = -50;
                    TotalCurrent.MaxScaleValue = 100;
                    TotalCurrent.ScaleImage = new Uri(String.Concat(baseGaugePath, "current100A.png"), UriKind.Relative);
                    break;
            }
        }

        public int VoltageScaleNr
        {
            get
            {
                if (BatteryManagement == null) return 0;
                return BatteryManagement.VoltageScaleNr;
            }
            // Called by reflection when the model reports VoltageScaleNr. The incoming value is
            // unused; the switch reads the model through the getter.
            private set
            {
                RaisePropertyChanged(() => VoltageScaleNr);

                // Without a battery model, only the 10 to 60 image is assigned and the range is
                // left untouched.
                if (BatteryManagement == null)
                {
                    TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage10_60V.png"), UriKind.Relative);
                    return;
                }

                // Each scale number selects a range and a matching face: 0 gives 10 to 60, 1 gives
                // 40 to 140, 2 gives 100 to 200, 3 gives 150 to 300 and 4 gives 250 to 500. For
                // example, VoltageScaleNr 3 sets 150, 300 and voltage150_300V.png.
                switch (VoltageScaleNr)
                {
                    case 0:
                        TotalVoltage.MinScaleValue = 10;
                        TotalVoltage.MaxScaleValue = 60;
                        TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage10_60V.png"), UriKind.Relative);
                        break;
                    case 1:
                        TotalVoltage.MinScaleValue = 40;
                        TotalVoltage.MaxScaleValue = 140;
                        TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage40_140V.png"), UriKind.Relative);
                        break;
                    case 2:
                        TotalVoltage.MinScaleValue = 100;
                        TotalVoltage.MaxScaleValue = 200;
                        TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage100_200V.png"), UriKind.Relative);
                        break;
                    case 3:
                        TotalVoltage.MinScaleValue = 150;
                        TotalVoltage.MaxScaleValue = 300;
                        TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage150_300V.png"), UriKind.Relative);
                        break;
                    case 4:
                        TotalVoltage.MinScaleValue = 250;
                        TotalVoltage.MaxScaleValue = 500;
                        TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage250_500V.png"), UriKind.Relative);
                        break;
                    // Unknown numbers set only the 10 to 60 face and keep the MinScaleValue and
                    // MaxScaleValue that were set last.
                    default:
                        TotalVoltage.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage10_60V.png"), UriKind.Relative);
                        break;
                }
            }
        }


        #region Properties



        public DoubleParameterViewModel TotalCurrent
        {
            get
            {
                if (BatteryManagement == null) return new DoubleParameterViewModel(new DoubleParameter());
                // The field is assigned before SetCurrentScale runs. SetCurrentScale reads
                // TotalCurrent again, and with the field still null that read would re-enter this
                // branch without end.
                if (_totalCurrentVm == null)
                {
                    _totalCurrentVm = new DoubleParameterViewModel(BatteryManagement.TotalCurrent);
                    SetCurrentScale();
                }

                return _totalCurrentVm;
            }
            private set
            {
                RaisePropertyChanged(() => TotalCurrent);
            }
        }

        public DoubleParameterViewModel TotalVoltage
        {
            get
            {
                if (BatteryManagement == null) return new DoubleParameterViewModel(new DoubleParameter());

                // The first voltage gauge starts on the 10 to 60 range, the same as VoltageScaleNr
                // 0, until a scale change arrives.
                if (_totalVoltageVm == null)
                {
                    _totalVoltageVm = new DoubleParameterViewModel(BatteryManagement.TotalVoltage);
                    _totalVoltageVm.MinScaleValue = 10;
                    _totalVoltageVm.MaxScaleValue = 60;
                    _totalVoltageVm.ScaleImage = new Uri(String.Concat(baseGaugePath, "voltage10_60V.png"), UriKind.Relative);
                }

                return _totalVoltageVm;
            }
            private set
            {
                RaisePropertyChanged(() => TotalVoltage);
            }
        }

        public DoubleParameterViewModel TotalCapacity
        {
            get
            {
                if (BatteryManagement == null) return new DoubleParameterViewModel(new DoubleParameter());

                if (_totalCapacityVm == null)
                {
                    // The capacity gauge spans 0 to 100 on a fixed face, and nothing here changes
                    // it later.
                    _totalCapacityVm = new DoubleParameterViewModel(BatteryManagement.TotalCapacity);
                    _totalCapacityVm.MinScaleValue = 0;
                    _totalCapacityVm.MaxScaleValue = 100;
                    _totalCapacityVm.ScaleImage = new Uri(String.Concat(baseGaugePath, @"capacity.png"), UriKind.Relative);
                }

                return _totalCapacityVm;
            }
            set { RaisePropertyChanged(() => TotalCapacity); }
        }

        public CellTempViewModel CellTemperatures
        {
            get
            {
                // Without a battery model, each read builds a new pair from two fresh placeholder
                // cells.
                if (BatteryManagement == null) return new CellTempViewModel(MinTempCell, MaxTempCell);
                // Once cached, this pair holds the cell view models that existed at first read.
                // The MinTempCell and MaxTempCell setters push later replacements into it.
                return _cellTempViewModel ?? (_cellTempViewModel = new CellTempViewModel(MinTempCell, MaxTempCell));
            }
            set { RaisePropertyChanged(() => CellTemperatures); }
        }

        public CellVoltagesViewModel CellVoltages
        {
            get
            {
                if (BatteryManagement == null) return new CellVoltagesViewModel(MinVoltageCell, MaxVoltageCell);
                return _cellVoltagesViewModel ?? (_cellVoltagesViewModel = new CellVoltagesViewModel(MinVoltageCell, MaxVoltageCell));
            }
            set { RaisePropertyChanged(() => CellVoltages); }
        }


        public KeyDoubleParameterViewModel MinTempCell
        {
            get
            {
                if (BatteryManagement == null) return new KeyDoubleParameterViewModel(new KeyDoubleParameter()); 

                if (_minTempCellVm == null)
                {
                    // Temperature cells share a -40 to 80 range and one face image, and the
                    // maximum cell is set up the same way.
                    _minTempCellVm = new KeyDoubleParameterViewModel(BatteryManagement.MinTempCell);
                    _minTempCellVm.MinScaleValue = -40;
                    _minTempCellVm.MaxScaleValue = 80;
                    _minTempCellVm.ScaleImage = new Uri(String.Concat(baseGaugePath, "temperatureCelsius.png"), UriKind.Relative);
                }

                return _minTempCellVm;
            }
            set
            {
                // Forwards the new view model into the CellTemperatures pair before notifying, so
                // that pair's binding sees the change.
                CellTemperatures.MinCell = value;
                RaisePropertyChanged(() => MinTempCell);
            }
        }
        public KeyDoubleParameterViewModel MaxTempCell
        {
            get
            {
                if (BatteryManagement == null) return new KeyDoubleParameterViewModel(new KeyDoubleParameter()); 

                if (_maxTempCellVm == null)
                {
                    _maxTempCellVm = new KeyDoubleParameterViewModel(BatteryManagement.MaxTempCell);
                    _maxTempCellVm.MinScaleValue = -40;
                    _maxTempCellVm.MaxScaleValue = 80;
                    _maxTempCellVm.ScaleImage = new Uri(String.Concat(baseGaugePath, "temperatureCelsius.png"), UriKind.Relative);
                }

                return _maxTempCellVm;
            }
            set
            {
                CellTemperatures.MaxCell = value;
                RaisePropertyChanged(() => MaxTempCell);
            }
        }

        public KeyDoubleParameterViewModel MinVoltageCell
        {
            get
            {
                if (BatteryManagement == null) return new KeyDoubleParameterViewModel(new KeyDoubleParameter()); 

                if (_minVoltageCellVm == null)
                {
                    // Cell voltage gauges span 2 to 5 on the cellvolt_white face, and
                    // MaxVoltageCell uses the same settings.
                    _minVoltageCellVm = new KeyDoubleParameterViewModel(BatteryManagement.MinVoltageCell);
                    _minVoltageCellVm.MinScaleValue = 2;
                    _minVoltageCellVm.MaxScaleValue = 5;
                    _minVoltageCellVm.ScaleImage = new Uri(String.Concat(baseGaugePath, "cellvolt_white.png"), UriKind.Relative);
                }

                return _minVoltageCellVm;
            }
            set
            {
                // Unlike the temperature setters, this setter only notifies and does not touch
                // CellVoltages.
                RaisePropertyChanged(() => MinVoltageCell);
            }
        }
        public KeyDoubleParameterViewModel MaxVoltageCell
        {
            get
            {
                if (BatteryManagement == null) return new KeyDoubleParameterViewModel(new KeyDoubleParameter()); 

                if (_maxVoltageCellVm == null)
                {
                    _maxVoltageCellVm = new KeyDoubleParameterViewModel(BatteryManagement.MaxVoltageCell);
                    _maxVoltageCellVm.MinScaleValue = 2;
                    _maxVoltageCellVm.MaxScaleValue = 5;
                    _maxVoltageCellVm.ScaleImage = new Uri(String.Concat(baseGaugePath, "cellvolt_white.png"), UriKind.Relative);
                }

                return _maxVoltageCellVm;
            }
            set
            {
                RaisePropertyChanged(() => MaxVoltageCell);
            }
        }

        #endregion
        /// <summary>
        /// Relays battery model changes. The outer loop keeps the writable property here whose name
        /// equals e.PropertyName, and the inner loop finds the model property of that name and
        /// hands its value to that setter. For example, when the model raises Plugged, the model's
        /// Plugged value goes to the private Plugged setter, which raises Plugged so the view
        /// re-reads it. Names with no match on either side are ignored.
        /// </summary>
        protected override void OnBatteryManagementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is used rather than the stored BatteryManagement, and senders of any
            // other type are dropped.
            BatteryManagement batteryManagement = sender as BatteryManagement;
            if (batteryManagement == null) return;

            foreach (PropertyInfo mvmProperty in _properties)
            {
                if (mvmProperty.Name != e.PropertyName || !mvmProperty.CanWrite) continue;
                foreach (PropertyInfo property in batteryManagement.Properties)
                {
                    if (property.Name != mvmProperty.Name || !mvmProperty.CanRead) continue;
                    var value = property.GetValue(batteryManagement, null);
                    // SetValue passes the model's value as it is, so it must be assignable to this
                    // property's type or reflection throws.
                    mvmProperty.SetValue(this, value, null);
                }
            }
        }

        /// <summary>
        /// Adds nothing beyond the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
