/*
 * Shows a calibration view model in a window. On Loaded it runs ReadCommand to fill the values.
 * OnClosing vetoes any close while the view model reports IsBusy. Otherwise the base method raises
 * Closing, which sends CalibrationWindowClosedMessage, and then the DataContext is cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Messaging;
using _123Helpers;

namespace BMS.Views
{
	public partial class CalibrationWindow : Window
	{
        SystemLog mLog = new SystemLog(typeof(CalibrationWindow));

		public CalibrationWindow()
		{
			this.InitializeComponent();

            this.Loaded += CalibrationWindow_Loaded;

            Closing += CalibrationWindow_Closing;
		}

		public CalibrationWindow(BMS.ViewModel.CalibrationSettingsViewModel dataContext)
		{
            // The DataContext is set before InitializeComponent, so bindings built from the markup
            // find it immediately.
            this.DataContext = dataContext;

            this.InitializeComponent();

            this.Loaded += CalibrationWindow_Loaded;

            Closing += CalibrationWindow_Closing;
		}

        private void CalibrationWindow_Closing(object sender, EventArgs e)
        {
            // This runs only from base.OnClosing, so a close cancelled for being busy sends no
            // message.
            Messenger.Default.Send(new Messages.CalibrationWindowClosedMessage());
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var vm = DataContext as BMS.ViewModel.CalibrationSettingsViewModel;
            if(vm != null && vm.IsBusy)
            {
                mLog.Trace("Cancel OnClosing because calibration is busy");
                // The base method is skipped, so Closing subscribers never see the vetoed attempt.
                e.Cancel = true;
                return;
            }

            mLog.Trace("normal close");
            base.OnClosing(e);
            // Clearing the DataContext happens after Closing subscribers have run, so they still
            // see the view model.
            this.DataContext = null;
        }

        private void CalibrationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as BMS.ViewModel.CalibrationSettingsViewModel;
            if (vm == null)
                return;

            // Without a CalibrationSettingsViewModel, as with the parameterless constructor,
            // nothing is read.
            vm.ReadCommand.Execute(null);
        }
	}
}
