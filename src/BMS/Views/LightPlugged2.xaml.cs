/*
 * Shows a two-state plug light: the On dependency property, false by default, is mapped to the
 * OnState or OffState visual state by a static change callback that passes the new value to an
 * instance method.
 */
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore.Model;
using GalaSoft.MvvmLight.Messaging;
using BMS.Messages;

namespace BMS.Views
{
    public partial class LightPlugged2 : UserControl
    {
        public LightPlugged2()
        {
            this.InitializeComponent();

        }

        public bool On
        {
            get
            {
                return (bool)GetValue(OnProperty);
            }
            set
            {
                SetValue(OnProperty, value);
            }
        }

        /// <summary>
        /// The callback does not run for the default false, so OffState is entered only after On
        /// has been true and is then set back to false.
        /// </summary>
        public static readonly DependencyProperty OnProperty =
            DependencyProperty.Register("On", typeof(bool), typeof(LightPlugged2), new PropertyMetadata(false, OnPropertyChanged));

        static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var light = sender as LightPlugged2;
            if (light != null)
            {
                light.OnConnectedChanged((bool)args.NewValue);
            }
        }

        private void OnConnectedChanged(bool newValue)
        {
            // true goes to OnState and false to OffState, animated through any transitions defined
            // in the XAML.
            VisualStateManager.GoToState(this, newValue ? "OnState" : "OffState", true);
        }
    }
}
