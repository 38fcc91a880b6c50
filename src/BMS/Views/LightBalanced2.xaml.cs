/*
 * Shows a charge light driven by two dependency properties: Enabled shows or hides the whole
 * control, and State picks one of the XAML visual states. Both change callbacks are static and
 * cast the sender back to this control before acting, so they do nothing for any other sender
 * type. WPF runs change callbacks only when a value actually changes, so neither the default
 * Enabled of true nor the default State of Off runs any code at startup.
 */
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore.Model;

namespace BMS.Views
{
    public partial class LightBalanced2 : UserControl
    {
        public LightBalanced2()
        {
            this.InitializeComponent();
        }

        public bool Enabled
        {
            get
            {
                return (bool)GetValue(EnabledProperty);
            }
            set
            {
                SetValue(EnabledProperty, value);
            }
        }

        /// <summary>
        /// Collapsed takes the control out of layout, so nearby elements close up the gap while the
        /// light is disabled.
        /// </summary>
        static void OnEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var light = sender as LightBalanced2;
            if (light != null)
            {
                // Only toggles visibility; the visual state is not reapplied here.
                light.Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled", typeof(bool), typeof(LightBalanced2), new PropertyMetadata(true, OnEnabledPropertyChanged));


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
        /// The default is Off, and setting State to the value it already has raises no callback, so
        /// State must really change before this code enters any visual state.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ChargeState), typeof(LightBalanced2), new PropertyMetadata(ChargeState.Off, OnStatePropertyChanged));

        static void OnStatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var light = sender as LightBalanced2;
            if (light != null)
            {
                light.OnStateChanged((ChargeState)args.NewValue);
            }
        }

        private void OnStateChanged(ChargeState newValue)
        {
            // While disabled, State changes are not applied. After re-enabling, the light keeps
            // the last state it entered until State changes again.
            if (!Enabled)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Values not listed below fall back to OnState; the names must match the
                // VisualStates in the XAML.
                string state = "OnState";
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

                // With useTransitions true, any VisualTransition defined in the XAML animates the
                // move; GoToState returns false and changes nothing if the name is not found.
                VisualStateManager.GoToState(this, state, true);
            }
        }
    }
}
