/*
 * Adds a given view-model locator to a control's resources under the key "Locator", but only when
 * the application's base directory path contains "Blend 4".
 */
using System;
using System.Linq;
using System.Windows;
namespace _briteRia.Helpers
{
    public class ViewModelLocatorHelper
    {
        public static void CreateStaticViewModelLocatorForDesigner(System.Windows.FrameworkElement control, Object viewModelLocator)
        {
            if (AppDomain.CurrentDomain.BaseDirectory.Contains("Blend 4"))
            {
                control.Resources.Add("Locator", viewModelLocator);
            }
        }
    }
}
