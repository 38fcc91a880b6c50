/*
 * Main application window. It restores its size, position and state from WindowSettings when built
 * and saves them in Window_Closing. Through Messenger it switches between the dashboard and
 * settings views, opens a calibration dialog, shows message boxes and shows or hides a debug
 * window. Once loaded, it passes each new part of MainViewModel.DebugText to that debug window and
 * runs the view model's load command.
 */
using System.Windows;
using BMS.Messages;
using BMS.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using _briteRia;
using BMS.Views;
using CommonServiceLocator;

namespace _LORLALOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One debug window is created with the main window and reused; showing and hiding never
        /// create a new one.
        /// </summary>
        private DebugWindow _debugWindow = new DebugWindow();

        public MainWindow()
        {
            InitializeComponent();

            Closing += MainWindow_Closing;

            WindowSettings ws = new WindowSettings();

            Height = ws.WindowHeight;
            Width = ws.WindowWidth;
            Top = ws.WindowTop;
            Left = ws.WindowLeft;
            WindowState = ws.WindowState;

            KeyDown += MainWindow_KeyDown;

            Messenger.Default.Register<SwitchTabMessage>(this, SwitchTabView);
            Messenger.Default.Register<ShowCalibrationMessage>(this, ShowCalibrationWindow);
            Messenger.Default.Register<DialogMessage>(this, (msg) =>
                                             {
                                                 // The box is owned by this window, and the clicked
                                                 // button goes back through the message's callback so
                                                 // the sender gets the answer.
                                                 MessageBoxResult result = MessageBox.Show(this, msg.Content, msg.Caption, msg.Button, MessageBoxImage.Exclamation);
                                                 msg.ProcessCallback(result);
                                             });
            Messenger.Default.Register<ShowHideDebugView>(this, (msg) =>
                                             {
                                                 if (msg.IsVisible)
                                                 {
                                                     _debugWindow.Show();
                                                 }
                                                 if (!msg.IsVisible)
                                                 {
                                                     _debugWindow.Hide();
                                                 }
                                             });

        }

        void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F8 can only show the debug window; hiding it takes a ShowHideDebugView message.
            if(e.Key == System.Windows.Input.Key.F8)
            {
                _debugWindow.Show();
            }

        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModelLocator.Cleanup();
        }

        private void ShowCalibrationWindow(ShowCalibrationMessage message)
        {
            CalibrationSettingsViewModel viewModel = ServiceLocator.Current.GetInstance<CalibrationSettingsViewModel>();

            // IsInitializing is true only while the CalibrationWindow is built around the view
            // model, and false again before the dialog opens.
            viewModel.IsInitializing = true;
            CalibrationWindow window = new CalibrationWindow(viewModel);
            window.Owner = this;

            viewModel.IsInitializing = false;

            // ShowDialog blocks until the calibration window closes; setting Owner first keeps it
            // tied to this window.
            window.ShowDialog();
        }

        private void SwitchTabView(SwitchTabMessage switchTabMessage)
        {
            // A tab other than Dashboard or Settings leaves both views collapsed.
            bool dashboardIsVisible = switchTabMessage.CurrentViewTab == ViewTabs.Dashboard;
            bool settingsIsVisible = switchTabMessage.CurrentViewTab == ViewTabs.Settings;

            dashboardView.Visibility = dashboardIsVisible ? Visibility.Visible : Visibility.Collapsed;
            settingsView.Visibility = settingsIsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainViewModel viewModel = this.DataContext as MainViewModel;

            if(viewModel != null)
            {
                // Each debug message added to DebugText goes on to the debug window.
                int shownLength = 0;
                viewModel.PropertyChanged += (o, args) =>
                {
                    if (args.PropertyName != "DebugText") return;
                    string text = viewModel.DebugText;
                    // The change may be raised off the UI thread, so the debug window is updated
                    // through the dispatcher. The text is read before dispatching, and shownLength
                    // marks how much has already been passed on. For example, if shownLength is 10
                    // and the text now has 25 characters, characters 10 to 24 are sent and
                    // shownLength becomes 25.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        _debugWindow.HandleNewText(text.Substring(shownLength).TrimEnd());
                        shownLength = text.Length;
                    });
                };
                // Runs only after the handler is attached, so debug text produced during loading
                // still reaches the window.
                viewModel.ViewLoadedCommand.Execute(null);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // These values are the ones the constructor reads back the next time the window opens.
            WindowSettings ws = new WindowSettings();
            ws.WindowHeight = Height;
            ws.WindowWidth = Width;
            ws.WindowTop = Top;
            ws.WindowLeft = Left;
            ws.WindowState = WindowState;
            ws.Save();

            MainViewModel viewModel = this.DataContext as MainViewModel;

            if(viewModel != null)
            {
                viewModel.WindowClosing.Execute(null);
            }

        }
    }
}
