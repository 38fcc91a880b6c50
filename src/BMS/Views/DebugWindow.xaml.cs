using System;
using System.Windows;
using System.Windows.Controls;


namespace BMS.Views
{
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The user's close only hides the window, so F8 can show it again; the application's
        /// shutdown ignores the cancel and closes it.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }
        public void HandleNewText(string pText)
        {
            this.edDebug.AppendText(pText + Environment.NewLine);
            // The caret goes past the new line so ScrollToEnd keeps the newest text in view.
            this.edDebug.SelectionStart = this.edDebug.Text.Length;
            this.edDebug.ScrollToEnd();
        }
    }
}
