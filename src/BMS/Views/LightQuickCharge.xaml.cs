/*
 * Shows a quick-charge light whose visual state tracks the State property. A static change
 * callback casts the sender and calls the instance method, which picks a state name and moves to
 * it with transitions.
 */
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore.Model;

namespace BMS.Views {
    public partial class LightQuickCharge : UserControl {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register ("State", typeof (ChargeState), typeof (LightQuickCharge), new PropertyMetadata (ChargeState.Off, OnStatePropertyChanged));

        public LightQuickCharge () {
            InitializeComponent ();
        }

        public ChargeState State {
            get { return (ChargeState)GetValue (StateProperty); }
            set { SetValue (StateProperty, value); }
        }

        private static void OnStatePropertyChanged (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            var light = sender as LightQuickCharge;
            if (light != null) light.OnStateChanged ((ChargeState)args.NewValue);
        }

        private void OnStateChanged (ChargeState newValue) {
            // OnState is the fallback for any ChargeState outside the three handled cases; Off
            // maps to OffState and Selected to SelectedState. The default Off does not raise the
            // callback, so no state is set here until State first changes.
            string state = "OnState";
            switch (newValue) {
                case ChargeState.Off:
                    state = "OffState";
                    break;
                case ChargeState.On:
                    state = "OnState";
                    break;
                case ChargeState.Selected:
                    state = "SelectedState";
                    break;
            }
            VisualStateManager.GoToState (this, state, true);
        }
    }
}
