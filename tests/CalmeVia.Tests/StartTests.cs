using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using CalmeVia.Common;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// What the start loads before the first screen shows: App.xaml merges the palette of the
    /// chosen theme (ThemePalette, from the program's own resources), and the licence banner of
    /// the main screen and the licence window look their brushes up with FindResource, which
    /// throws when a palette lacks one ("CalmeVia could not start").
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void EveryThemeHasACompiledPaletteWithTheBrushesTheStartLooksUp()
        {
            string[] compiled;
            using (var stream = typeof(ThemeManager).Assembly.GetManifestResourceStream("CalmeVia.g.resources"))
            using (var reader = new ResourceReader(stream))
                compiled = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "CalmeVia.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

            Assert.Equal(6, ThemeManager.Themes.Count);
            foreach (ExTheme theme in ThemeManager.Themes)
            {
                Assert.Contains("themes/palettes/" + theme.Id.ToLowerInvariant() + ".baml", compiled);
                var keys = XDocument.Load(Path.Combine(root, "002_CalmeVia", "Themes", "Palettes", theme.Id + ".xaml"))
                    .Root.Elements().Select(e => (string)e.Attribute(x + "Key")).ToList();
                foreach (string key in new[] { "Warning", "Danger", "Success", "TextMuted" })
                    Assert.Contains("CalmeVia.Brush." + key, keys);
                Assert.Contains("CalmeVia.Theme.IsLight", keys);
            }
        }
    }
}
