using System.Windows;
using System.Windows.Media;

namespace _briteRia
{
    /// <summary>
    /// Shows whether the unit is connected: a green light when it is, a red one when it is not.
    /// </summary>
    public partial class ControlConnected
    {
        public ControlConnected()
        {
            InitializeComponent();
        }

        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        /// <summary>
        /// Defaults to false, which matches the red light and text in the XAML.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty = DependencyProperty.Register("IsConnected",
           typeof(bool), typeof(ControlConnected),
           new PropertyMetadata(false, OnIsConnectedPropertyChanged));

        static void OnIsConnectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ControlConnected;
            if (control == null) return;

            var connected = (bool)e.NewValue;
            control.ellipse.Fill = connected ? Brushes.Lime : Brushes.Red;
            control.lblConnected.Content = connected ? "Connected" : "Not connected";
        }
    }
}
