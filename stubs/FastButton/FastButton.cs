// Stand-in for the FastButton keyboard button library: a flat button painted in ButtonColor. Its
// look is in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace FastButton
{
    public class FastButton : Button
    {
        public static readonly DependencyProperty ButtonColorProperty = DependencyProperty.Register(
            nameof(ButtonColor), typeof(Brush), typeof(FastButton), new PropertyMetadata(Brushes.DimGray));

        static FastButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FastButton), new FrameworkPropertyMetadata(typeof(FastButton)));
        }

        public Brush ButtonColor
        {
            get { return (Brush)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }
    }
}
