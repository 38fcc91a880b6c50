/*
 * Keeps the main window's height, width, top, left and state as user-scoped application settings,
 * which .NET stores per user and loads when a value is first read. Each property reads and writes
 * one entry of the settings collection under its own name, starting from the text in its
 * DefaultSettingValue.
 */
using System.Configuration;
using System.Windows;

namespace _LORLALOR
{
    /// <summary>
    /// The main window's placement, kept between runs in the user's settings file.
    /// </summary>
    public sealed class WindowSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// New values survive to the next run only once Save is called on the instance.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("600")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("800")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        /// <summary>
        /// The default text "Normal" is converted to the WindowState value of that name.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Normal")]
        public WindowState WindowState
        {
            get { return (WindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }
    }
}
