/*
 * Draws a light as an ellipse whose fill and outline colours are supplied as dependency properties
 * for an off look and an on look. When the template is applied, the ellipse gets new solid brushes
 * made from the Off colours.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BMS.Views {
    public partial class LightBase : UserControl {
        /// <summary>
        /// These are registered with no metadata, so the colours have no change callback. Setting
        /// one after the template is applied does not repaint the ellipse.
        /// </summary>
        public static readonly DependencyProperty FillColorOffProperty = DependencyProperty.Register ("FillColorOff", typeof (Color), typeof (LightBase), null);
        public static readonly DependencyProperty StrokeColorOffProperty = DependencyProperty.Register ("StrokeColorOff", typeof (Color), typeof (LightBase), null);
        public static readonly DependencyProperty FillColorOnProperty = DependencyProperty.Register ("FillColorOn", typeof (Color), typeof (LightBase), null);
        public static readonly DependencyProperty StrokeColorOnProperty = DependencyProperty.Register ("StrokeColorOn", typeof (Color), typeof (LightBase), null);

        public LightBase () {
            InitializeComponent ();
        }

        public Color FillColorOff {
            get { return (Color)GetValue (FillColorOffProperty); }
            set { SetValue (FillColorOffProperty, value); }
        }

        public Color StrokeColorOff {
            get { return (Color)GetValue (StrokeColorOffProperty); }
            set { SetValue (StrokeColorOffProperty, value); }
        }

        public Color FillColorOn {
            get { return (Color)GetValue (FillColorOnProperty); }
            set { SetValue (FillColorOnProperty, value); }
        }

        public Color StrokeColorOn {
            get { return (Color)GetValue (StrokeColorOnProperty); }
            set { SetValue (StrokeColorOnProperty, value); }
        }

        public override void OnApplyTemplate () {
            base.OnApplyTemplate ();

            // Brushes are built from the current property values at this point, so colours set in
            // XAML before the template is applied are the ones shown.
            Ellipse.Fill = new SolidColorBrush (FillColorOff);
            Ellipse.Stroke = new SolidColorBrush (StrokeColorOff);
        }
    }
}
