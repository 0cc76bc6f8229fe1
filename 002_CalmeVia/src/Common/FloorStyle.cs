using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalmeVia.Common
{
    /// <summary>
    /// The restaurant floor's look for the station table and the POS view's
    /// table dock, which share the table widget.
    /// </summary>
    public static class FloorStyle
    {
        /// <summary>The floor plan's backdrop - the theme's floor brush, or a near-black when it has none.
        /// </summary>
        public static Brush Floor
        {
            get
            {
                // Looked up on every read, so a theme change shows up the next time; the fallback
                // brush is new each call.
                return Application.Current?.TryFindResource("CalmeVia.Brush.Floor") is Brush b ? b
                    : new SolidColorBrush(Color.FromRgb(0x14, 0x15, 0x18));
            }
        }

        /// <summary>
        /// Corners on any table in the floor plan, so round stays round
        /// at any footprint.
        /// </summary>
        public static CornerRadius TableCorners(bool round, double width, double height)
        {
            // Half the shorter side turns a round table into a circle or a capsule; other tables
            // get a fixed 12.
            return new CornerRadius(round ? Math.Min(width, height) / 2 : 12);
        }
    }
}
