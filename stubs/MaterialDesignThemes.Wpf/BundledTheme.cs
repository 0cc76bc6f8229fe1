// Stand-in for the Material Design in XAML library: the theme dictionary only records the base
// theme it is given; it brings no Material Design resources.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme
    {
        Inherit,
        Light,
        Dark,
    }

    public class BundledTheme : ResourceDictionary
    {
        public BaseTheme BaseTheme { get; set; }
    }
}
