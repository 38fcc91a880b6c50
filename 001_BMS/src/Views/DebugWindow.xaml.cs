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
        public void HandleNewText(string pText)
        {
            this.edDebug.AppendText(pText + Environment.NewLine);
            // The caret goes past the new line so ScrollToEnd keeps the newest text in view.
            this.edDebug.SelectionStart = this.edDebug.Text.Length;
            this.edDebug.ScrollToEnd();
        }
    }
}
