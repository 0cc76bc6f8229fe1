/*
 * Small helpers for setup pages: a text value that falls back when blank, and a lookup of the
 * window that counts as current.
 */
using System.Linq;
using System.Windows;

namespace CalmeVia.SetupModule
{
    internal static class SetupRules
    {
        public static string OrDefault(string value, string fallback)
        {
            // Example: "  Bar " gives "Bar"; null, an empty string or only spaces give the
            // fallback.
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        // The window that is active now, or the main window when none is.
        public static Window ActiveWindow()
        {
            var app = Application.Current;
            var window = app == null ? null : app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            // With no active window this falls back to MainWindow, and it returns null when there
            // is no Application, as outside a running WPF app.
            if (window == null)
            {
                var current = Application.Current;
                if (current == null) return null;
                window = current.MainWindow;
            }
            return window;
        }
    }
}
