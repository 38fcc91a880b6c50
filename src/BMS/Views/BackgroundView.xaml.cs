/*
 * Shows status messages broadcast over the MVVM Light messenger in a label, and hides each one
 * about three seconds later unless the message asks to stay. Messages arrive in
 * DisplayStatusMessage, which records the message and its time in fields that a 250 ms timer reads
 * on another thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using _LORLALORCore.Model;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using BMS.Messages;

namespace BMS.Views
{
    /// <summary>
    /// Interaction logic for BackgroundView.xaml
    /// </summary>
    public partial class BackgroundView : UserControl
    {
        private readonly System.Timers.Timer _updateStatusMessageTimer;
        private DateTime _statusMessageTime;
        private StatusMessage _statusMessage;

        public BackgroundView()
        {
            InitializeComponent();

 			// Create timer
			_updateStatusMessageTimer = new System.Timers.Timer(250);
			_updateStatusMessageTimer.Elapsed += UpdateStatusMessage;
			_updateStatusMessageTimer.Start();

            lblStatus.Visibility = System.Windows.Visibility.Hidden;

            Messenger.Default.Register<StatusMessage>(this, DisplayStatusMessage);
        }

        private void UpdateStatusMessage(object sender, ElapsedEventArgs e)
        {
            if(_statusMessage != null && !_statusMessage.DoNotHide)
            {
				// For example, a message stamped at 12:00:00 is hidden on the first tick after
				// 12:00:03, so within about 250 ms of that moment; later ticks keep queuing the
				// same hide.
				if (_statusMessageTime < DateTime.Now.AddSeconds(-3))
				{
					DispatcherHelper.CheckBeginInvokeOnUI(() =>
					{
						lblStatus.Visibility = System.Windows.Visibility.Hidden;

					});
				}
            }
        }

        private void DisplayStatusMessage(StatusMessage statusMessage)
        {
            // The time is stamped before the message is taken, so the timer thread never sees the
            // new message with the old message's time.
            _statusMessageTime = DateTime.Now;
            _statusMessage = statusMessage;
            
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
	            lblStatus.Visibility = System.Windows.Visibility.Visible;
	            // Uses the captured parameter, not the field, so a newer message cannot change
	            // what this update shows.
	            lblStatus.Content = statusMessage.Text;
	            lblStatus.Foreground = statusMessage.IsError ? new SolidColorBrush(System.Windows.Media.Colors.Red) : new SolidColorBrush(System.Windows.Media.Colors.White);
            });
        }
    }
}
