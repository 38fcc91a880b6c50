/*
 * Shows a quick-charge light whose State dependency property, Off by default, selects one of three
 * visual states. The static callback casts the sender and passes the new value to OnStateChanged,
 * which maps it to a state name and calls VisualStateManager. Unlike the balanced light, this
 * control has no Enabled switch, so every State change is applied.
 */
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore.Model;

namespace BMS.Views
{
    public partial class LightQuickCharge2 : UserControl
    {
        public LightQuickCharge2()
        {
            this.InitializeComponent();
        }

        public ChargeState State
        {
            get
            {
                return (ChargeState)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }


        /// <summary>
        /// No code sets a visual state for the default Off, because the callback runs only when
        /// State changes.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ChargeState), typeof(LightQuickCharge2), new PropertyMetadata(ChargeState.Off, OnStatePropertyChanged));

        static void OnStatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var light = sender as LightQuickCharge2;
            if (light != null)
            {
                light.OnStateChanged((ChargeState)args.NewValue);
            }
        }

        private void OnStateChanged(ChargeState newValue)
        {
            // Any value not listed below falls back to OnState.
            string state = "OnState";

                // For example, changing State from Off to Selected sets state to SelectedState
                // before GoToState runs.
                switch (newValue)
                {
                    case ChargeState.Off:
                        {
                            state = "OffState";
                            break;
                        }
                    case ChargeState.On:
                        {
                            state = "OnState";
                            break;
                        }
                    case ChargeState.Selected:
                        {
                            state = "SelectedState";
                            break;
                        }
                }

            // These state names must match the VisualState names in this control's XAML.
            VisualStateManager.GoToState(this, state, true);
        }
    }
}
