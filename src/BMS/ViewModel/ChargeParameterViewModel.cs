/*
 * Exposes a ChargeParameter model to bindings and passes its change notifications on. The model's
 * PropertyChanged is relayed through OnPropertyChanged to a setter here that only raises
 * PropertyChanged, and the getter then reads the model again.
 */
using System.ComponentModel;
using System.Reflection;
using _LORLALORCore.Model;
using GalaSoft.MvvmLight;

namespace BMS.ViewModel {
    public class ChargeParameterViewModel : ViewModelBase {
        private readonly PropertyInfo[] _properties;

        public ChargeParameterViewModel(ChargeParameter chargeParameter) {
            ChargeParameter = chargeParameter;
            ChargeParameter.PropertyChanged += OnPropertyChanged;
            _properties = GetType().GetProperties();
        }

        public ChargeParameter ChargeParameter { get; set; }

        public ChargeState CurrentValue {
            get { return ChargeParameter.CurrentValue; }
            private set { RaisePropertyChanged(() => CurrentValue); }
        }

        /// <summary>
        /// A property is touched only when its name appears both here and in the model's Properties
        /// list. The value read from the model is passed to the setter but discarded, since the
        /// getter reads the model. CanWrite also counts private setters, so CurrentValue is
        /// reached.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            ChargeParameter chargeParameter = sender as ChargeParameter;
            if (chargeParameter == null) return;

            foreach (PropertyInfo mvmProperty in _properties) {
                if (mvmProperty.Name != e.PropertyName || !mvmProperty.CanWrite) continue;
                foreach (PropertyInfo property in chargeParameter.Properties) {
                    if (property.Name != mvmProperty.Name || !mvmProperty.CanRead) continue;
                    var value = property.GetValue(chargeParameter, null);
                    mvmProperty.SetValue(this, value, null);
                }
            }
        }
    }
}
