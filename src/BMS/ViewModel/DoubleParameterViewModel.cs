/*
 * Wraps a DoubleParameter model for a gauge. Values such as CurrentValue come straight from the
 * model, and their setters exist only so OnPropertyChanged can trigger a notification by
 * reflection when the model reports a change. The scale range and image are kept here instead, set
 * by the dashboard to pick a gauge face.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using _LORLALORCore;
using _LORLALORCore.Model;
using GalaSoft.MvvmLight;

namespace BMS.ViewModel {
    public class DoubleParameterViewModel : ViewModelBase {
        private readonly PropertyInfo[] _properties;
        private double _maxScaleValue;
        private double _minScaleValue;
        private Uri _scaleImage;
        /// <summary>
        /// Subscribes to the model's PropertyChanged, so a null model throws here. The property
        /// list is captured once and reused for every event.
        /// </summary>
        public DoubleParameterViewModel(DoubleParameter doubleParameter) {
            DoubleParameter = doubleParameter;
            DoubleParameter.PropertyChanged += OnPropertyChanged;
            _properties = GetType().GetProperties();
        }

        public DoubleParameter DoubleParameter { get; set; }

        /// <summary>
        /// The setter ignores the value it receives and only tells bindings to re-read the model.
        /// </summary>
        public double CurrentValue {
            get { return DoubleParameter.CurrentValue; }
            set { RaisePropertyChanged(() => CurrentValue); }
        }

        public double MaxValue {
            get { return DoubleParameter.MaxValue; }
            set { RaisePropertyChanged(() => MaxValue); }
        }

        public double MinValue {
            get { return DoubleParameter.MinValue; }
            set { RaisePropertyChanged(() => MinValue); }
        }

        public bool IsRunning {
            get { return DoubleParameter.IsRunning; }
            set { RaisePropertyChanged(() => IsRunning); }
        }

        public bool IsConnected {
            get { return DoubleParameter.IsConnected; }
            set { RaisePropertyChanged(() => IsConnected); }
        }

        public double MaxScaleValue
        {
            get { return _maxScaleValue; }
            set
            {
                // Uses an exact double comparison, so assigning the same range again raises
                // nothing.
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
                // Uri's == compares by value, so a freshly built Uri for the same image path
                // raises no notification. The dashboard builds one on every scale change.
                if (_scaleImage == value) return;
                _scaleImage = value;
                RaisePropertyChanged(() => ScaleImage);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            DoubleParameter doubleParameter = sender as DoubleParameter;
            if (doubleParameter == null) return;

            foreach (PropertyInfo mvmProperty in _properties) {
                // For example, when the model raises MaxValue, only MaxValue here matches and is
                // writable. The model's MaxValue is read and passed to the setter, which raises
                // MaxValue for the view.
                if (mvmProperty.Name != e.PropertyName || !mvmProperty.CanWrite) continue;
                foreach (PropertyInfo property in doubleParameter.Properties) {
                    if (property.Name != mvmProperty.Name || !mvmProperty.CanRead) continue;
                    var value = property.GetValue(doubleParameter, null);
                    mvmProperty.SetValue(this, value, null);
                }
            }
        }
    }
}
