/*
 * Shows an error light that moves between the OnState and OffState visual states, with
 * transitions, whenever the On property changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace BMS.Views {
    public partial class LightError : UserControl {
        public static readonly DependencyProperty OnProperty = DependencyProperty.Register ("On", typeof (bool), typeof (LightError), new PropertyMetadata (false, OnPropertyChanged));

        public LightError () {
            InitializeComponent ();
        }

        public bool On {
            get { return (bool)GetValue (OnProperty); }
            set { SetValue (OnProperty, value); }
        }

        private static void OnPropertyChanged (DependencyObject sender, DependencyPropertyChangedEventArgs args) {
            var light = sender as LightError;
            if (light != null) light.OnConnectedChanged ((bool)args.NewValue);
        }

        /// <summary>
        /// True selects OnState and false selects OffState. The callback fires only on a change, so
        /// the default false never calls this by itself.
        /// </summary>
        private void OnConnectedChanged (bool newValue) {
            VisualStateManager.GoToState (this, newValue ? "OnState" : "OffState", true);
        }
    }
}
