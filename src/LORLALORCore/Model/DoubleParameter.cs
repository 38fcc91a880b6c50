/*
 * Maps a raw device reading onto a display scale. DataUpdate parses a hex string, and
 * SetInputValue clamps the number to MinInputValue..MaxInputValue and maps it linearly into
 * MinValue..MaxValue, storing the result in CurrentValue. The double setters raise a property
 * change only when the value moves by 0.001 or more, and the bool setters only when the value
 * flips. Properties holds the public properties of the runtime type, captured at construction.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace _LORLALORCore.Model
{
    public class DoubleParameter : Parameter
    {
        /// <summary>
        /// Filled from this.GetType(), so a derived instance lists its own properties as well as
        /// these.
        /// </summary>
        public PropertyInfo[] Properties { get; set; }

        /// <summary>
        /// Fraction of the way the clamped input lies through the input range, 0 to 1; protected so
        /// subclasses can read it.
        /// </summary>
        protected double _displayFraction;
        private double _currentValue;
        private double _minValue;
        private double _maxValue;
        private double _defaultValue;
        private bool _isRunning;
        private bool _isConnected;

        public DoubleParameter()
        {
            Properties = this.GetType().GetProperties();
        }

        public double CurrentValue
        {
            get
            {
                return _currentValue;
            }

            set
            {
                // Differences under 0.001 count as no change, so setting 3.0004 over 3.0 keeps the
                // old value and raises nothing.
                if (Math.Abs(_currentValue - value) < 0.001)
                    return;

                _currentValue = value;
                RaisePropertyChanged(() => CurrentValue);
            }
        }

        public double MinValue
        {
            get
            {
                return _minValue;
            }

            set
            {
                if (Math.Abs(_minValue - value) < 0.001)
                    return;

                _minValue = value;
                RaisePropertyChanged(() => MinValue);
            }
        }

        public double MaxValue
        {
            get
            {
                return _maxValue;
            }

            set
            {
                if (Math.Abs(_maxValue - value) < 0.001)
                    return;

                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
            }
        }

        public double DefaultValue
        {
            get
            {
                return _defaultValue;
            }

            set
            {
                if (Math.Abs(_defaultValue - value) < 0.001)
                    return;

                _defaultValue = value;
                RaisePropertyChanged(() => DefaultValue);
            }
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }

            set
            {
                if (_isRunning == value)
                    return;

                _isRunning = value;
                RaisePropertyChanged(() => IsRunning);
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }

            set
            {
                if (_isConnected == value)
                    return;

                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }

        /// <summary>
        /// Raw input range that incoming readings are clamped to before scaling.
        /// </summary>
        public double MinInputValue { get; set; }

        public double MaxInputValue { get; set; }

        public override void DataUpdate(string data)
        {
            // parse hex values to dec
            ProcessDataUpdate(int.Parse(data, NumberStyles.HexNumber));
        }

        public override void ProcessDataUpdate(double inputValue)
        {
            SetInputValue(inputValue);
        }

        public override void SetInputValue(double inputValue)
        {
            CurrentInputValue = inputValue;

            // Clamping happens before the fraction is taken, so out-of-range readings pin to the
            // ends of the display range.
            if (CurrentInputValue > MaxInputValue)
                CurrentInputValue = MaxInputValue;

            if (CurrentInputValue < MinInputValue)
                CurrentInputValue = MinInputValue;

            // With input range 0..1023 and value range 0..5, an input of 512 gives a fraction of
            // about 0.5005 and a CurrentValue of about 2.502.
            _displayFraction = (CurrentInputValue - MinInputValue) / (MaxInputValue - MinInputValue);
            // Math.Abs makes the span positive, so the result always counts upward from MinValue
            // even if MaxValue is the smaller bound.
            CurrentValue = MinValue + ((_displayFraction) * (Math.Abs(MaxValue - MinValue)));
        }

        public override void ResetToDefault()
        {
            // Only the displayed value is reset; the stored input value and fraction keep their
            // last reading.
            CurrentValue = DefaultValue;
        }
    }
}
