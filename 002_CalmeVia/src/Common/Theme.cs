/*
 * Supplies the brushes for the flat windows by looking each key up in the application resources on
 * every property read, so a resource replaced at runtime is picked up on the next read. When no
 * application exists, the key is missing, or the resource is not a SolidColorBrush, a new frozen
 * brush in the fixed colour is returned.
 */
using System.Windows;
using System.Windows.Media;

namespace CalmeVia.Common
{
    /// <summary>
    /// Brushes used by the flat, fixed-layout windows. Each is looked up by resource key at every
    /// call, with a fixed colour as fallback when the key is missing.
    /// </summary>
    public static class Theme
    {
        /// <summary>
        /// These are button fill colours; the text and surface brushes below use a separate set of
        /// keys.
        /// </summary>
        public static SolidColorBrush Primary { get { return Get("CalmeVia.Button.Primary", Color.FromRgb(30, 138, 58)); } }
        public static SolidColorBrush Accent { get { return Get("CalmeVia.Button.Accent", Color.FromRgb(142, 84, 163)); } }
        public static SolidColorBrush AccentStrong { get { return Get("CalmeVia.Button.AccentStrong", Color.FromRgb(94, 46, 112)); } }
        public static SolidColorBrush Category { get { return Get("CalmeVia.Button.Category", Color.FromRgb(59, 47, 74)); } }
        public static SolidColorBrush Item { get { return Get("CalmeVia.Button.Item", Color.FromRgb(46, 58, 72)); } }
        public static SolidColorBrush Neutral { get { return Get("CalmeVia.Button.Neutral", Color.FromRgb(58, 61, 66)); } }
        public static SolidColorBrush Warning { get { return Get("CalmeVia.Button.Warning", Color.FromRgb(217, 96, 11)); } }
        public static SolidColorBrush Danger { get { return Get("CalmeVia.Button.Danger", Color.FromRgb(198, 40, 40)); } }

        /// <summary>
        /// Panel, border and text brushes; several share a name with a button brush but use a
        /// different key, such as Danger and DangerText.
        /// </summary>
        public static SolidColorBrush Border { get { return Get("CalmeVia.Brush.Border", Color.FromRgb(62, 65, 71)); } }
        public static SolidColorBrush PanelAlt { get { return Get("CalmeVia.Brush.PanelAlt", Color.FromRgb(42, 44, 48)); } }
        public static SolidColorBrush Panel { get { return Get("CalmeVia.Brush.Panel", Color.FromRgb(30, 31, 34)); } }
        public static SolidColorBrush Text { get { return Get("CalmeVia.Brush.Text", Color.FromRgb(236, 236, 236)); } }
        public static SolidColorBrush TextMuted { get { return Get("CalmeVia.Brush.TextMuted", Color.FromRgb(164, 168, 175)); } }
        public static SolidColorBrush SuccessText { get { return Get("CalmeVia.Brush.Success", Color.FromRgb(95, 210, 125)); } }
        public static SolidColorBrush WarningText { get { return Get("CalmeVia.Brush.Warning", Color.FromRgb(255, 178, 89)); } }
        public static SolidColorBrush DangerText { get { return Get("CalmeVia.Brush.Danger", Color.FromRgb(255, 107, 107)); } }
        public static SolidColorBrush WarningSurface { get { return Get("CalmeVia.Brush.WarningSurface", Color.FromRgb(58, 42, 20)); } }
        public static SolidColorBrush DangerSurface { get { return Get("CalmeVia.Brush.DangerSurface", Color.FromRgb(58, 26, 26)); } }

        private static SolidColorBrush Get(string key, Color fallback)
        {
            // A found resource is returned as the very instance held in the resources, so callers
            // share it with every other user of that key.
            var brush = Application.Current?.TryFindResource(key) as SolidColorBrush;

            if (brush != null)
                return brush;

            var fallbackBrush = new SolidColorBrush(fallback);
            // Freezing makes the fallback immutable and usable from any thread; a new one is made
            // on each read, so two reads never return the same fallback instance.
            fallbackBrush.Freeze();
            return fallbackBrush;
        }
    }
}
