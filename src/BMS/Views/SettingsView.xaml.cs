/*
 * Code-behind for a settings user control that relabels and rearranges its controls according to
 * the application-wide product type. For PCE products, the charging-specific controls are
 * collapsed, the start, stop and maximum labels get supply wording, and the margins are reset.
 * Every other product instead hides the charge-restart and discharge-restart groups.
 */
using System.Windows.Controls;
using System.Windows;
using _briteRia;
using System.Windows.Threading;
using _zenteRo;
using System.ComponentModel;
using _LORLALORCore.Model;

namespace BMS.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // In design mode a black background is applied; at run time this branch is skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                this.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }

            // Runs before the product-type branch, because the named elements are only assigned
            // once the XAML is loaded.
            InitializeComponent();

            if (App.ProductType == EProductType.PCE)
            {
                grdChargingAlgorithm.Visibility = Visibility.Collapsed;
                lblTitleChargeSettings.Content = "System settings";
                paChargingCurrent.Visibility = Visibility.Collapsed;
                lblChargeStart.Content = "Supply on:";
                lblChargeStop.Content = "Supply off:";
                lblMaximum.Content = "Every:";

                grdTimeSettings.Margin = new Thickness(0, 0, 0, 0);
                btGaugeCalibration.Margin = new Thickness(0, 35, 0, 0);
                grdMinimumChargeCurrent.Visibility = Visibility.Collapsed;
                btGaugeCalibration.Visibility = Visibility.Collapsed;
                grdSettings.Margin = new Thickness(12, 150, 12, 100);
                // This assignment replaces the zero margin set above, leaving a top margin of 12
                // and zero on the other sides.
                grdTimeSettings.Margin = new System.Windows.Thickness() { Top = 12};
                grdTimeSettings.Margin = new System.Windows.Thickness() { Top = 12 };
                grdCellTemperature.Margin = new System.Windows.Thickness() { Top = 12 };
            }
            else
            {
                grdChargeRestart.Visibility = Visibility.Collapsed;
                grdDischargeRestart.Visibility = Visibility.Collapsed;
            }
        }
    }
}
