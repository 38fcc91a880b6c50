/*
 * A clickable switch image whose picture follows the OtherSelected dependency property: true shows
 * the settings switch image, and false clears it. The property-changed callback keeps the image in
 * step with later changes, and the mouse handlers show a hand cursor while the pointer is over the
 * image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace BMS.Views
{
    /// <summary>
    /// Interaction logic for SwitchViews.xaml
    /// </summary>

    public partial class SwitchViews : UserControl
    {
        public static readonly DependencyProperty OtherSelectedProperty = DependencyProperty.Register("OtherSelected", typeof (bool), typeof (SwitchViews), new PropertyMetadata(false, OnOtherSelectedChanged));

        public SwitchViews()
        {
            InitializeComponent();

            if (OtherSelected)
            {
                imgState.Source = new BitmapImage(new Uri("/LORLALOR;component/Images/switch_settings.png", UriKind.Relative));
            }
        }

        private static void OnOtherSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A value set after construction, by markup or a binding, switches the image too.
            var view = (SwitchViews)d;
            view.imgState.Source = (bool)e.NewValue ? new BitmapImage(new Uri("/LORLALOR;component/Images/switch_settings.png", UriKind.Relative)) : null;
        }

        public bool OtherSelected
        {
            get { return (bool)GetValue(OtherSelectedProperty); }
            set { SetValue(OtherSelectedProperty, value); }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so the MouseLeave handler must
        /// reset it to null, or the hand cursor stays everywhere.
        /// </summary>
        private void image1_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void image1_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
