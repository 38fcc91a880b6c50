/*
 * Holds the current and default ChargeState of one charge mode for binding. Both start Off, and
 * unlike the battery model's setters these raise a change notification on every assignment, even
 * when the value is the same.
 */
using GalaSoft.MvvmLight;

namespace _LORLALORCore.Model
{
    public class ChargeParameter : Parameter
    {
        private ChargeState _currentValue;
        private ChargeState _defaultValue;

        public ChargeParameter()
        {
            Properties = GetType().GetProperties();
            _currentValue = ChargeState.Off;
            _defaultValue = ChargeState.Off;
        }

        public System.Reflection.PropertyInfo[] Properties { get; set; }

        public ChargeState CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
                RaisePropertyChanged(() => CurrentValue);
            }
        }

        public ChargeState DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                RaisePropertyChanged(() => DefaultValue);
            }
        }
    }
}
