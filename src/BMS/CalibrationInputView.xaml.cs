/*
 * Hosts an integer calibration input together with a percentage label. Value is a dependency
 * property that the up and down buttons step by one within 0 to 50. Percentage is a string
 * dependency property, and every change to it is copied straight into lblPercentage. When the text
 * box gains focus, a bound Value is pushed to its source and the text is selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace BMS
{
    public partial class CalibrationInputView : UserControl
    {
        public CalibrationInputView()
        {
            this.InitializeComponent();
            this.tbValue.TextChanged += tbValue_TextChanged;
            this.tbValue.GotFocus += tbValue_GotFocus;
        }

        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        public string Percentage
        {
            get
            {
                return (string)GetValue(PercentageProperty);
            }
            set
            {
                SetValue(PercentageProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            lblPercentage.Content = Percentage;
        }

        /// <summary>
        /// No metadata is given, so Value starts at the int default of 0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(CalibrationInputView));



        /// <summary>
        /// The default "0" is what lblPercentage shows until a different Percentage is set.
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(string), typeof(CalibrationInputView), new PropertyMetadata("0", OnPercentagePropertyChanged));

        private static void OnPercentagePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The cast guards against a sender that is not this control; in that case the label is
            // left alone.
            var ci = sender as CalibrationInputView;
            if (ci != null)
            {
                ci.lblPercentage.Content = ci.Percentage;
            }
        }

        void tbValue_GotFocus(object sender, RoutedEventArgs e)
        {
            // GetBindingExpression returns null when Value is not bound, and the early return then
            // also skips SelectAll.
            var binding = GetBindingExpression(ValueProperty);
            if (binding == null) return;
            binding.UpdateSource();

            this.tbValue.SelectAll();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // The bound is checked before stepping, so from 49 one click gives 50 and further
            // clicks leave it at 50.
            if (Value < 50)
            {
                Value += 1;
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (Value > 0)
            {
                Value -= 1;
            }
        }
    }
}
