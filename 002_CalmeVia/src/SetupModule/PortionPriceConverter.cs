/*
 * Turns a bound menu item into a price label for display: one value or a "low - high" range. Any
 * value that is not a menu item with portions gives an empty string. Converting back throws.
 */
using EvvaTra.Domain.Models.Menu;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// One price when all portions cost the same, "low - high" otherwise.
    /// </summary>
    public class PortionPriceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is MenuItem item) || item.menuItemPortions == null || item.menuItemPortions.Count == 0)
                return "";

            decimal low = item.menuItemPortions.Min(x => x.Price);
            decimal high = item.menuItemPortions.Max(x => x.Price);
            // N2 follows the current thread culture, not the culture argument; portions at 10 and
            // 12.5 give "10.00 - 12.50" in an English culture, two at 8 give "8.00".
            return low == high ? low.ToString("N2") : low.ToString("N2") + " - " + high.ToString("N2");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
