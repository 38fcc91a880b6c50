/*
 * Wraps a KeyDoubleParameter model for one cell gauge, adding Nr to the current, minimum and
 * maximum readings. Model values are read through on each get. Their setters only raise
 * PropertyChanged and are invoked by reflection from OnPropertyChanged when the model reports a
 * change. The scale range and face image are stored locally and set by the dashboard, such as -40
 * to 80 for temperature cells.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using _LORLALORCore;
using _LORLALORCore.Model;
using GalaSoft.MvvmLight;

namespace BMS.ViewModel {
    public class KeyDoubleParameterViewModel : ViewModelBase {
        private readonly PropertyInfo[] _properties;
        private double _maxScaleValue;
        private double _minScaleValue;
        private Uri _scaleImage;
        /// <summary>
        /// A null model throws on subscribing. The property list is read once and reused for every
        /// event.
        /// </summary>
        public KeyDoubleParameterViewModel(KeyDoubleParameter keyDoubleParameter) {
            KeyDoubleParameter = keyDoubleParameter;
            KeyDoubleParameter.PropertyChanged += OnPropertyChanged;
            _properties = GetType().GetProperties();
        }

        public KeyDoubleParameter KeyDoubleParameter { get; set; }

        public int Nr
        {
            get { return KeyDoubleParameter.Nr; }
            // The setter is private but is still reached by OnPropertyChanged, since CanWrite and
            // reflection's SetValue include non-public setters.
            private set { RaisePropertyChanged(() => Nr); }
        }

        public double CurrentValue {
            get { return KeyDoubleParameter.CurrentValue; }
            private set { RaisePropertyChanged(() => CurrentValue); }
        }

        public double MaxValue {
            get { return KeyDoubleParameter.MaxValue; }
            set { RaisePropertyChanged(() => MaxValue); }
        }

        public double MinValue {
            get { return KeyDoubleParameter.MinValue; }
            set { RaisePropertyChanged(() => MinValue); }
        }

        public double MaxScaleValue
        {
            get { return _maxScaleValue; }
            set
            {
                if (_maxScaleValue == value) return;
                _maxScaleValue = value;
                RaisePropertyChanged(() => MaxScaleValue);
            }
        }

        public double MinScaleValue
        {
            get { return _minScaleValue; }
            set
            {
                if (_minScaleValue == value) return;
                _minScaleValue = value;
                RaisePropertyChanged(() => MinScaleValue);
            }
        }

        public Uri ScaleImage
        {
            get { return _scaleImage; }
            set
            {
                // Uri equality compares by value, so reassigning an equal path raises nothing.
                if (_scaleImage == value) return;
                _scaleImage = value;
                RaisePropertyChanged(() => ScaleImage);
            }
        }

        public bool IsRunning {
            get { return KeyDoubleParameter.IsRunning; }
            set { RaisePropertyChanged(() => IsRunning); }
        }

        public bool IsConnected {
            get { return KeyDoubleParameter.IsConnected; }
            set { RaisePropertyChanged(() => IsConnected); }
        }

        /// <summary>
        /// The outer loop keeps the one property here named by the event, and the inner loop finds
        /// the model property of that name and passes its value to the setter. The setter drops the
        /// value and raises the notification. Names unknown to either side do nothing.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            KeyDoubleParameter keyDoubleParameter = sender as KeyDoubleParameter;
            if (keyDoubleParameter == null) return;

            foreach (PropertyInfo mvmProperty in _properties) {
                if (mvmProperty.Name != e.PropertyName || !mvmProperty.CanWrite) continue;
                foreach (PropertyInfo property in keyDoubleParameter.Properties) {
                    if (property.Name != mvmProperty.Name || !mvmProperty.CanRead) continue;
                    var value = property.GetValue(keyDoubleParameter, null);
                    mvmProperty.SetValue(this, value, null);
                }
            }
        }
    }
}
