/*
 * Code-behind for a dashboard user control that chooses which indicator lights are shown from the
 * application-wide product type. The constructor sets visibility once after the XAML tree is
 * built. The DataContextChanged handler collapses the first balanced light again for
 * secondary-battery products each time the data context changes.
 */
using System.Windows;
using System.Windows.Controls;
using _LORLALORCore;
using _zenteRo;
using _briteRia;
using _123Helpers;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using _123BluetoothConnection;
using _LORLALORCore.Model;

namespace BMS.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            // Must run before the branches below, because the named light fields are only assigned
            // when the XAML is loaded.
            InitializeComponent();
            if (App.ProductType == EProductType.PCS)
            {
                lightBalanced1.Visibility = Visibility.Visible;
                lightPlugged2.Visibility = Visibility.Collapsed;
                lightBalanced2.Visibility = Visibility.Collapsed;
                lightQuickCharge2.Visibility = Visibility.Collapsed; 
            }
            else if (App.ProductType == EProductType.SecondaryBatteries )
            {
                // Secondary-battery products both hide and disable the two balanced lights.
                lightBalanced2.Visibility = Visibility.Collapsed;
                lightBalanced2.Enabled = false;
                lightBalanced1.Visibility = Visibility.Collapsed;
                lightBalanced1.Enabled = false;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null check skips the case where the event arrives before the light field is
            // assigned.
            if (App.ProductType == EProductType.SecondaryBatteries && lightBalanced1 != null)
            {
                lightBalanced1.Visibility = Visibility.Collapsed;
            }
        }

        private void ViewBackground_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
