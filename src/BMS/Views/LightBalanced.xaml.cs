/*
 * Shows a charge-state light whose XAML visual state follows the State property and which can be
 * hidden entirely through Enabled. Changes to either dependency property arrive through static
 * callbacks that cast the sender and forward to the instance. While Enabled is false, a State
 * change only collapses the control.
 */
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore.Model;

namespace BMS.Views {
    public partial class LightBalanced : UserControl {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register ("Enabled", typeof (bool), typeof (LightBalanced), new PropertyMetadata (true, OnEnabledPropertyChanged));
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register ("State", typeof (ChargeState), typeof (LightBalanced), new PropertyMetadata (ChargeState.Off, OnStatePropertyChanged));

        public LightBalanced () {
            InitializeComponent ();
        }

        public bool Enabled {
            get { return (bool)GetValue (EnabledProperty); }
            set { SetValue (EnabledProperty, value); }
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed. It does not re-run the state mapping, so
        /// the visual state stays at whatever the last enabled State change set.
        /// </summary>
        private static void OnEnabledPropertyChanged (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            var light = sender as LightBalanced;
            if (light != null)
                light.Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public ChargeState State {
            get { return (ChargeState)GetValue (StateProperty); }
            set { SetValue (StateProperty, value); }
        }

        private static void OnStatePropertyChanged (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            var light = sender as LightBalanced;
            if (light != null) light.OnStateChanged ((ChargeState)args.NewValue);
        }

        private void OnStateChanged (ChargeState newValue) {
            if (!Enabled) {
                Visibility = Visibility.Collapsed;
                return;
            }

            // Any ChargeState other than Off, On or Selected keeps this starting name and so falls
            // back to OnState. For example, Selected becomes SelectedState.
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
