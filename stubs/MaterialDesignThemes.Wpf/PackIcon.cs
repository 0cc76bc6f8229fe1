// Stand-in for the Material Design in XAML library: PackIcon draws a placeholder (a ring with the
// capitals of the icon name) in its Foreground, not the real icon set.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(default(PackIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ForegroundProperty)
                InvalidateVisual();
        }

        // Without Width and Height the icon takes 24 x 24.
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(System.Math.Min(24, constraint.Width), System.Math.Min(24, constraint.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double size = System.Math.Min(ActualWidth, ActualHeight);
            if (size <= 0)
                return;
            var centre = new Point(ActualWidth / 2, ActualHeight / 2);
            double stroke = size / 12;
            dc.DrawEllipse(null, new Pen(Foreground, stroke), centre, size / 2 - stroke, size / 2 - stroke);

            string letters = new string(Kind.ToString().Where(char.IsUpper).Take(2).ToArray());
            var text = new FormattedText(letters, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                size * 0.36, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y - text.Height / 2));
        }
    }
}
