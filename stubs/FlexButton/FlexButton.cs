// Stand-in for the FlexButton touch button library: a flat button painted in ButtonColor. Its look
// is in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace FlexButton
{
    public class FlexButton : ButtonBase
    {
        public static readonly DependencyProperty ButtonColorProperty = DependencyProperty.Register(
            nameof(ButtonColor), typeof(Brush), typeof(FlexButton), new PropertyMetadata(Brushes.DimGray));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool), typeof(FlexButton), new PropertyMetadata(false));

        static FlexButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexButton), new FrameworkPropertyMetadata(typeof(FlexButton)));
        }

        public Brush ButtonColor
        {
            get { return (Brush)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
