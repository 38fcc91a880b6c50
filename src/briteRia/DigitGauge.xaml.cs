/*
 * Shows a number on four digit slots, each an unlit ghost label with a lit label above it, plus up
 * to three decimal dots and an optional sign label. Dependency-property callbacks route every
 * change into one of a few instance methods. A CurrentValue change is formatted with
 * DisplayFormat, stripped of its minus sign and dot, and right-aligned into the slots.
 * OnFormatChanged is re-run on each update to set the dot and move the labels for the format's
 * width. IsRunning and IsConnected change only what is shown: stopping or disconnecting draws zero
 * without changing CurrentValue, and a disconnect also hides the lit labels.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace _briteRia
{
    /// <summary>
    /// Interaction logic for DigitGauge.xaml
    /// </summary>
    public partial class DigitGauge
    {
        private const double MinScaleValue = 0;
        /// <summary>
        /// _appliedLayout holds the key of the layout whose margin shifts are in place, and
        /// _appliedLength holds that layout's slot count, so the next layout can undo them. Both
        /// start empty or zero, meaning no shifts are applied yet.
        /// </summary>
        private char _degreeSymbol = '°';
        private bool _resetPointerOnStartUp = true;
        private string _appliedLayout;
        private int _appliedLength;

        public DigitGauge()
        {
            InitializeComponent();
            Background = Brushes.Transparent;

            // ShowSign still has its default false here, so the plus labels start collapsed;
            // OnShowSignPropertyChanged shows them later.
            this.lblPlus.Visibility = ShowSign ? Visibility.Visible : Visibility.Collapsed;
            this.lblPlusBack.Visibility = ShowSign ? Visibility.Visible : Visibility.Collapsed;

            // The dots stay hidden until a format with a dot reaches OnFormatChanged.
            this.lblDot1.Visibility = Visibility.Collapsed;
            this.lblDot1Back.Visibility = Visibility.Collapsed;

            this.lblDot2.Visibility = Visibility.Collapsed;
            this.lblDot2Back.Visibility = Visibility.Collapsed;

            this.lblDot3.Visibility = Visibility.Collapsed;
            this.lblDotBack3.Visibility = Visibility.Collapsed;

            // Start
            this.lblDigits0.Content = "  ";
            // Two spaces match the width of the "digit plus space" text written later, so a blank
            // slot keeps its size.
            this.lblDigits1.Content = "  ";
            this.lblDigits2.Content = "  ";
            this.lblDigits3.Content = "  ";

            this.lblPlus.Content = "  "; 
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a new gauge has a 4-unit border until the property is turned off.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register("ShowBorder",
           typeof(bool), typeof(DigitGauge),
           new PropertyMetadata(true, OnShowBorderValuePropertyChanged));

        private static void OnShowBorderValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;
            digits.border.BorderThickness = ((bool)e.NewValue) ? new Thickness(4) : new Thickness(0);
        }

        public string DisplayFormat
        {
            get { return (string)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        /// <summary>
        /// The empty default makes ToString use general formatting and gives a layout of zero
        /// slots, so no margin shift or ghost hiding takes place.
        /// </summary>
        public static readonly DependencyProperty DisplayFormatProperty =
            DependencyProperty.Register("DisplayFormat", typeof(string), typeof(DigitGauge),
            new FrameworkPropertyMetadata("", OnDisplayFormatChanged));

        private static void OnDisplayFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;
            digits.OnFormatChanged((string)e.NewValue);
        }

        public Uri CurrentSource
        {
            get { return (Uri)GetValue(CurrentSourceProperty); }
            set { SetValue(CurrentSourceProperty, value); }
        }

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public bool ShowSign
        {
            get { return (bool)GetValue(ShowSignProperty); }
            set { SetValue(ShowSignProperty, value); }
        }

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        /// <summary>
        /// Every CurrentValue change is shown, whether or not IsRunning is set; only IsConnected
        /// decides, through CheckHideDigits, whether it stays visible.
        /// </summary>
        static void OnCurrentValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;
            digits.OnCurrentValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        static void OnIsRunningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;
            digits.OnIsRunningChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Ignored while disconnected. Stopping shows 0 without touching CurrentValue, and starting
        /// shows the stored CurrentValue again, so a value set while stopped appears once running
        /// resumes.
        /// </summary>
        private void OnIsRunningChanged(bool isRunning)
        {
            if (!IsConnected) return;

            if (!isRunning)
            {
                OnCurrentValueChanged(CurrentValue, 0.0);
            }
            else
            {
                OnCurrentValueChanged(0.0, CurrentValue);
            }
        }

        static void OnIsConnectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;

            if (digits == null) return;

            digits.OnIsConnectedChanged((bool)e.NewValue);
        }

        /// <summary>
        /// On disconnect the display is first reset to zero and then every digit, dot and sign is
        /// hidden. Reconnecting does nothing here; the next value update makes the digits visible
        /// again.
        /// </summary>
        private void OnIsConnectedChanged(bool isConnected)
        {
            if (isConnected) return;

            OnCurrentValueChanged(CurrentValue, 0.0);
            CheckHideDigits();
        }

        public static readonly DependencyProperty CurrentSourceProperty = DependencyProperty.Register("CurrentSource",
            typeof(Uri), typeof(DigitGauge), new FrameworkPropertyMetadata(OnCurrentSourcePropertyChanged));

        /// <summary>
        /// The 0.0 default must be a double literal; DependencyProperty.Register throws if the
        /// default's type does not match the property type.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(double),
            typeof(DigitGauge), new PropertyMetadata(0.0, OnCurrentValuePropertyChanged));

        public static readonly DependencyProperty ShowSignProperty = DependencyProperty.Register("ShowSign",
           typeof(bool), typeof(DigitGauge),
           new PropertyMetadata(false, OnShowSignPropertyChanged));

        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register("IsRunning",
           typeof(bool), typeof(DigitGauge),
           new PropertyMetadata(false, OnIsRunningPropertyChanged));

        /// <summary>
        /// The callback runs only when the value actually changes, so a gauge left at the false
        /// default never runs OnIsConnectedChanged.
        /// </summary>
        public static readonly DependencyProperty IsConnectedProperty = DependencyProperty.Register("IsConnected",
           typeof(bool), typeof(DigitGauge),
           new PropertyMetadata(false, OnIsConnectedPropertyChanged));

        /// <summary>
        /// Runs at the end of every value update, so values that arrive while disconnected are
        /// formatted but stay hidden. The ghost labels and lblPlusBack are not touched.
        /// </summary>
        private void CheckHideDigits()
        {
            if (IsConnected) return;

            lblDigits0.Visibility = Visibility.Collapsed;
            lblDigits1.Visibility = Visibility.Collapsed;
            lblDigits2.Visibility = Visibility.Collapsed;
            lblDigits3.Visibility = Visibility.Collapsed;

            lblPlus.Visibility = Visibility.Collapsed;

            lblDot1.Visibility = Visibility.Collapsed;
            lblDot2.Visibility = Visibility.Collapsed;
            lblDot3.Visibility = Visibility.Collapsed;
        }

        private void OnFormatChanged(string newFormat)
        {
            int position;
            // The dots are cleared first, so a format without a dot shows none.
            lblDot1.Visibility = Visibility.Collapsed;
            lblDot2.Visibility = Visibility.Collapsed;
            lblDot3.Visibility = Visibility.Collapsed;
            // The dot's distance from the end of the format picks the dot: "00.0" is 4 − 2 = 2,
            // which shows dot 3; "0.00" is 4 − 1 = 3, which shows dot 2; "0.000" is 5 − 1 = 4,
            // which shows dot 1. Any other distance shows no dot.
            if (newFormat.Contains("."))
            {
                position = newFormat.Length - (newFormat.IndexOf('.'));
                newFormat = newFormat.Replace(".", "");

                switch (position)
                {
                    case 2:
                        lblDot3.Visibility = Visibility.Visible;
                        break;
                    case 3:
                        lblDot2.Visibility = Visibility.Visible;
                        break;
                    case 4:
                        lblDot1.Visibility = Visibility.Visible;
                        break;
                }
            }

            // ChangeLeftMargin moves labels relative to where they already are, so the shifts
            // below must run once per layout. The key is the dot-less format joined with the bool
            // text of ShowSign. An unchanged key returns here, before the shifts are applied
            // again; a new key first undoes the shifts of the layout before it.
            var layoutKey = newFormat + ShowSign;
            if (layoutKey == _appliedLayout) return;
            _appliedLayout = layoutKey;

            // The slot count is the number of format characters without the dot, plus one when the
            // sign takes a slot. For example, "0.0" with ShowSign gives 2 + 1 = 3.
            var length = newFormat.Length;
            if (ShowSign)
            {
                length++;
            }

            // One slot's shift in margin units: one missing slot moves a label by 31 and two
            // missing slots by 62.
            var leftMargin = 31;

            // The previous layout's shifts are moved back and the unlit ghosts it hid are shown
            // again, so each layout starts from the unshifted labels.
            var undo = _appliedLength == 1 ? 2 * leftMargin : (_appliedLength == 2 ? leftMargin : 0);
            ChangeLeftMargin(lblDot3, undo);
            ChangeLeftMargin(lblDotBack3, undo);
            ChangeLeftMargin(lblDigits3, undo);
            ChangeLeftMargin(lblDigitsBack3, undo);
            if (_appliedLength == 2)
            {
                ChangeLeftMargin(lblDot2, leftMargin);
                ChangeLeftMargin(lblDot2Back, leftMargin);
                ChangeLeftMargin(lblDigits2, leftMargin);
                ChangeLeftMargin(lblDigitsBack2, leftMargin);
            }
            lblDigitsBack0.Visibility = Visibility.Visible;
            lblDigitsBack1.Visibility = Visibility.Visible;
            lblDigitsBack2.Visibility = Visibility.Visible;
            _appliedLength = length;

            // A single slot keeps only slot 3 and its ghost, shifted two steps left (62); the
            // ghosts of slots 0 to 2 are hidden.
            if (length == 1)
            {
                lblDigitsBack0.Visibility = Visibility.Collapsed;
                lblDigitsBack1.Visibility = Visibility.Collapsed;
                lblDigitsBack2.Visibility = Visibility.Collapsed;

                leftMargin = 2 * leftMargin;

                ChangeLeftMargin(lblDot3, -leftMargin);
                ChangeLeftMargin(lblDotBack3, -leftMargin);

                ChangeLeftMargin(lblDigits3, -leftMargin);
                ChangeLeftMargin(lblDigitsBack3, -leftMargin);
            }
            else if (length == 2)
            {
                // Two slots keep slots 2 and 3, each shifted one step left (31), and hide ghosts 0
                // and 1.
                lblDigitsBack0.Visibility = Visibility.Collapsed;
                lblDigitsBack1.Visibility = Visibility.Collapsed;

                ChangeLeftMargin(lblDot2, -leftMargin);
                ChangeLeftMargin(lblDot2Back, -leftMargin);

                ChangeLeftMargin(lblDigits2, -leftMargin);
                ChangeLeftMargin(lblDigitsBack2, -leftMargin);

                ChangeLeftMargin(lblDot3, -leftMargin);
                ChangeLeftMargin(lblDotBack3, -leftMargin);

                ChangeLeftMargin(lblDigits3, -leftMargin);
                ChangeLeftMargin(lblDigitsBack3, -leftMargin);
            }
            else if (length == 3)
            {
                // Three slots need no shift; only ghost 0 is hidden. Four or more slots leave
                // every ghost visible.
                lblDigitsBack0.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Thickness is a struct, so the margin is copied, changed and assigned back; changing the
        /// copy alone would not move the control. Shifts add up, which is why the callers pair each
        /// shift with an undo.
        /// </summary>
        private void ChangeLeftMargin(Control pControl, int pDeviation)
        {
            Thickness oThickness = pControl.Margin;
            oThickness.Left += pDeviation;
            pControl.Margin = oThickness;
        }

        /// <summary>
        /// Example: -3.14159 with format "0.00" gives "-3.14", then "3.14", then "314". That fills
        /// slots 1 to 3 with "3 ", "1 " and "4 ", and with ShowSign a "- " sign is shown. The
        /// oldValue argument is not read.
        /// </summary>
        private void OnCurrentValueChanged(double oldValue, double newValue)
        {
            // The invariant culture always uses "." as the decimal separator, which the Replace
            // call below depends on whatever the thread's locale is.
            string converted = newValue.ToString(DisplayFormat, CultureInfo.InvariantCulture.NumberFormat);

            converted = converted.Replace("-", "");
            // Called on every update; the layout key in OnFormatChanged makes repeat calls with
            // the same format and sign return right after setting the dot.
            OnFormatChanged(DisplayFormat);
            converted = converted.Replace(".", "");

            // Slot 3 always shows the last digit, so it is made visible first; the branches below
            // fill or hide the other slots.
            lblDigits3.Visibility = Visibility.Visible;

            // More digits than the four slots hold show as dashes, so no earlier reading stays up
            // as if it were current.
            if (converted.Length > 4)
            {
                lblDigits0.Visibility = Visibility.Visible;
                lblDigits1.Visibility = Visibility.Visible;
                lblDigits2.Visibility = Visibility.Visible;

                lblDigits0.Content = lblDigits1.Content = lblDigits2.Content = lblDigits3.Content = "- ";
            }

            if (converted.Length == 4)
            {
                lblDigits0.Visibility = Visibility.Visible;
                lblDigits1.Visibility = Visibility.Visible;
                lblDigits2.Visibility = Visibility.Visible;

                lblDigits0.Content = converted[0] + " ";
                lblDigits1.Content = converted[1] + " ";
                lblDigits2.Content = converted[2] + " ";
                lblDigits3.Content = converted[3] + " ";
            }

            if (converted.Length == 3)
            {
                // Hidden keeps slot 0's space in layout, while the shorter readings below collapse
                // the unused slots.
                lblDigits0.Visibility = Visibility.Hidden;
                lblDigits1.Visibility = Visibility.Visible;
                lblDigits2.Visibility = Visibility.Visible;

                lblDigits1.Content = converted[0] + " ";
                lblDigits2.Content = converted[1] + " ";
                lblDigits3.Content = converted[2] + " ";
            }

            if (converted.Length == 2)
            {
                lblDigits0.Visibility = Visibility.Collapsed;
                lblDigits1.Visibility = Visibility.Collapsed;
                lblDigits2.Visibility = Visibility.Visible;

                lblDigits3.Visibility = Visibility.Visible;

                lblDigits2.Content = converted[0] + " ";
                lblDigits3.Content = converted[1] + " ";
            }

            if (converted.Length == 1)
            {
                lblDigits0.Visibility = Visibility.Collapsed;
                lblDigits1.Visibility = Visibility.Collapsed;
                lblDigits2.Visibility = Visibility.Collapsed;

                lblDigits3.Content = converted[0] + " ";
            }

            // With a two- or three-character format, the sign moves into the first free digit slot
            // instead of the separate plus label. signLabel tracks which label gets the sign text.
            if (ShowSign)
            {
                var signLabel = lblPlus;
                // DisplayFormat here still has its dot, so "0.0" has length 3 and puts the sign in
                // slot 0, and "00" has length 2 and puts it in slot 1. The plus labels are
                // collapsed in both cases.
                if (DisplayFormat.Length == 2)
                {
                    lblPlus.Visibility = Visibility.Collapsed;
                    lblPlusBack.Visibility = Visibility.Collapsed;
                    lblDigitsBack1.Content = "+ ";
                    lblDigitsBack1.Visibility = Visibility.Visible;
                    lblDigits1.Visibility = Visibility.Visible;

                    signLabel = lblDigits1;
                }
                if (DisplayFormat.Length == 3)
                {
                    lblPlus.Visibility = Visibility.Collapsed;
                    lblPlusBack.Visibility = Visibility.Collapsed;
                    lblDigitsBack0.Content = "+ ";
                    lblDigits0.Visibility = Visibility.Visible;

                    signLabel = lblDigits0;
                }


                // The sign label is shown again, as a disconnect hides it.
                signLabel.Visibility = Visibility.Visible;

                // Values that would round to zero get no sign. For example, 0.49 shows blank, 0.5
                // shows "+ " and -2 shows "- ".
                if (Math.Abs(newValue) < 0.5)
                {
                    signLabel.Content = "  ";
                }
                else
                {
                    signLabel.Content = newValue > 0 ? "+ " : "- ";
                }

            }

            // Hides the lit labels again when disconnected, as the steps above may have made them
            // visible.
            CheckHideDigits();
        }

        private static void OnCurrentSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;
        }

        /// <summary>
        /// The callback fires only on a real change, so each +30 shift is later matched by exactly
        /// one −30 shift. The layout key includes ShowSign, so the next value update re-runs the
        /// slot layout for the new width.
        /// </summary>
        static void OnShowSignPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;

            var sign = (bool)e.NewValue;
            digits.lblPlus.Visibility = sign ? Visibility.Visible : Visibility.Collapsed;
            digits.lblPlusBack.Visibility = sign ? Visibility.Visible : Visibility.Collapsed;

            // Turning on ShowSign moves every digit and dot 30 pixels left and narrows the border
            // by the same amount; turning it off moves them back and widens the border again.
            var leftMargin = sign ? 30 : -30;

            digits.ChangeLeftMargin(digits.lblDot1, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDot1Back, -leftMargin);

            digits.ChangeLeftMargin(digits.lblDot2, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDot2Back, -leftMargin);

            digits.ChangeLeftMargin(digits.lblDot3, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDotBack3, -leftMargin);


            digits.ChangeLeftMargin(digits.lblDigits0, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDigitsBack0, -leftMargin);

            digits.ChangeLeftMargin(digits.lblDigits1, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDigitsBack1, -leftMargin);

            digits.ChangeLeftMargin(digits.lblDigits2, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDigitsBack2, -leftMargin);

            digits.ChangeLeftMargin(digits.lblDigits3, -leftMargin);
            digits.ChangeLeftMargin(digits.lblDigitsBack3, -leftMargin);

            digits.border.Width -= leftMargin;
        }

        static void OnShowDot1PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;

            var visible = (bool)e.NewValue;
            digits.lblDot1.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            digits.lblDot1Back.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        static void OnShowDot2PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;

            var visible = (bool)e.NewValue;
            digits.lblDot2.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            digits.lblDot2Back.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        static void OnShowDot3PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var digits = d as DigitGauge;
            if (digits == null) return;

            var visible = (bool)e.NewValue;
            digits.lblDot3.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            digits.lblDotBack3.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void MovePointer(double angleValue)
        {

        }

        private void storyBoard_Completed(object sender, EventArgs e)
        {
        }
    }
}
