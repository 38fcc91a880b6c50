/*
 * Mirrors a CalibrationSettingsViewModel's status onto a status label and a busy indicator. The
 * DataContext becomes the ViewModel property, whose setter moves the PropertyChanged subscription
 * from the old view model to the new one. StatusMessage and IsBusy changes are marshalled onto the
 * UI thread before any element is touched.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BMS.ViewModel;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Media;
using BMS.Messages;
using GalaSoft.MvvmLight.Messaging;
using _123Helpers;

namespace BMS
{
    public partial class CalibrationView : UserControl
    {
        /// <summary>
        /// The view model whose PropertyChanged is currently handled; the setter keeps at most one
        /// subscription to it.
        /// </summary>
        private CalibrationSettingsViewModel _vm;

        SystemLog mLog = new SystemLog(typeof(CalibrationView));

        public CalibrationView()
        {
            InitializeComponent();
            // Hidden still reserves layout space, unlike Collapsed, which the handlers use later.
            this.lblStatus.Visibility = Visibility.Hidden;
            this.busyIndicator.Visibility = Visibility.Hidden;


        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            mLog.Trace("CalibrationView data context is: " + e.NewValue);

            // `as` yields null for any other DataContext, which drops the old subscription and
            // leaves none.
            ViewModel = e.NewValue as CalibrationSettingsViewModel;
        }

        public CalibrationSettingsViewModel ViewModel
        {
            get
            {
                return _vm;
            }

            set
            {
                // Returning on the same instance stops the handler from being attached twice,
                // which would run every update twice.
                if (_vm == value)
                {
                    return;
                }

                if (_vm != null)
                {
                    // Detaching first stops a replaced view model from driving this view.
                    _vm.PropertyChanged -= VmOnPropertyChanged;
                }

                _vm = value;

                if (_vm != null)
                {
                    _vm.PropertyChanged += VmOnPropertyChanged;
                }
            }
        }

        private void VmOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only these two property names are handled; every other change is ignored.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "StatusMessage":
                    {
                        // PropertyChanged may be raised off the UI thread; CheckBeginInvokeOnUI
                        // runs the lambda immediately on the UI thread, or queues it otherwise, in
                        // which case ViewModel is read when the lambda runs.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // An empty or null message collapses the label, and the busy indicator
                            // is refreshed here too.
                            this.lblStatus.Visibility = (!string.IsNullOrEmpty(ViewModel.StatusMessage)) ? Visibility.Visible : Visibility.Collapsed;
                            this.busyIndicator.Visibility = (ViewModel.IsBusy) ? Visibility.Visible : Visibility.Hidden;

                            this.lblStatus.Content = ViewModel.StatusMessage;
                            // Error statuses are shown in red; all others are shown in white.
                            this.lblStatus.Foreground = (ViewModel.IsErrorStatus) ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.White);
                            
                        });
                        break;
                    }

                case "IsBusy":
                    {
                        mLog.Trace("IsBusy: " + ViewModel.IsBusy);
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // When not busy, this path collapses the indicator, whereas the
                            // StatusMessage path only hides it.
                            this.busyIndicator.Visibility = (ViewModel.IsBusy) ? Visibility.Visible : Visibility.Collapsed;
                        });
                        break;
                    }
            }
        }
    }
}
