/*
 * Holds the fixed list of themes, resolves which one is current and persists the choice through an
 * INI file. The two resource classes read ThemeManager.Current when constructed, to set the
 * Material Design base theme and to merge the theme's palette. Current is resolved once, from the
 * override if set, otherwise from the saved id, and then cached for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MaterialDesignThemes.Wpf;
using Public_Lib;

namespace CalmeVia.Common
{
    //================================================================
    // THE STYLEBOOK'S THEMES.
    //
    // The themes the screens can be shown in; the chosen one is kept
    // in Setup.ini.
    //================================================================
    public static class ThemeManager
    {
        public const string DefaultThemeId = "ModernLight";

        private const string IniSection = "VIEW";
        private const string IniKey = "THEME";

        /// <summary>
        /// One entry must carry DefaultThemeId, since Find's fallback calls First and would throw
        /// without it.
        /// </summary>
        public static readonly IReadOnlyList<ExTheme> Themes = new List<ExTheme>
        {
            new ExTheme("ModernLight",   "Modern Light",    "Bright and clear: white tiles, indigo highlights and deep indigo bars. The CalmeVia default."),
            new ExTheme("MidnightPlum",  "Midnight Plum",   "Dark with a plum highlight."),
            new ExTheme("GraphiteBlue",  "Graphite Blue",   "Dark graphite with a calm blue highlight."),
            new ExTheme("EmeraldNight",  "Emerald Night",   "Dark with a fresh teal-green highlight."),
            new ExTheme("CharcoalAmber", "Charcoal Amber",  "Dark charcoal with a warm gold highlight."),
            new ExTheme("ClassicLight",  "Classic Light",   "Light screens with dark navy bars, for bright rooms and daylight."),
        };

        // The theme that owns the screen instead of the saved choice.
        public static string OverrideThemeId { get; set; }

        private static ExTheme _current;
        /// <summary>
        /// OverrideThemeId counts only if set before the first read; later changes to it, or a
        /// newly saved choice, do not alter the cached theme.
        /// </summary>
        public static ExTheme Current
        {
            get
            {
                if (_current == null) _current = Find(OverrideThemeId ?? ReadSavedThemeId());
                return _current;
            }
        }

        /// <summary>
        /// Matching ignores case; an unknown or null id yields the default theme, so the result is
        /// never null. E.g. "graphiteblue" finds Graphite Blue, while an unlisted id gives Modern
        /// Light.
        /// </summary>
        public static ExTheme Find(string id)
        {
            var theme = Themes.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
            if (theme == null) theme = Themes.First(x => x.Id == DefaultThemeId);
            return theme;
        }

        public static string ReadSavedThemeId()
        {
            // Passing the stored text through Find returns the list's own spelling and turns an
            // unknown entry into the default.
            try { return Find(new Class_Ini().Read(IniSection, IniKey, DefaultThemeId)).Id; }
            catch (Exception ex) { Logger.Error(ex, "Reading the theme from Setup.ini"); return DefaultThemeId; }
        }

        public static void SaveThemeId(string id)
        {
            // Only a listed id is written; an unknown one saves the default, and a failing write
            // reaches the caller.
            new Class_Ini().Write(IniSection, IniKey, Find(id).Id);
        }
    }

    //----------------------------------------------------------------
    // The Material Design base theme, light or dark to match.
    //----------------------------------------------------------------
    public class ExBundledTheme : BundledTheme
    {
        public ExBundledTheme()
        {
            // Reading Current here may be what first resolves and caches the theme.
            BaseTheme = ThemeManager.Current.IsLight ? BaseTheme.Light : BaseTheme.Dark;
        }
    }

    //----------------------------------------------------------------
    // The colours of the current theme.
    //----------------------------------------------------------------
    public class ThemePalette : ResourceDictionary
    {
        public ThemePalette()
        {
            // The palette comes from the theme resolved at construction; a later choice applies
            // only to dictionaries built afterwards.
            MergedDictionaries.Add(new ResourceDictionary { Source = ThemeManager.Current.PaletteUri });
        }
    }
}
