/*
 * Describes one navigation entry by its group, title and icon, plus one way to show it: a factory
 * that builds a page, or an action that opens a window from a given Window. Whichever constructor
 * is used sets one delegate and leaves the other null.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;

namespace CalmeVia.SetupModule
{
    /// <summary>An entry in the Setup page's left navigation. Either shows a page (CreatePage) or opens its own window (OpenWindow).</summary>
    public class SetupNavItem
    {
        public SetupNavItem(string group, string title, PackIconKind icon, Func<FrameworkElement> createPage)
        {
            Group = group;
            Title = title;
            Icon = icon;
            CreatePage = createPage;
        }

        public SetupNavItem(string group, string title, PackIconKind icon, Action<Window> openWindow)
        {
            Group = group;
            Title = title;
            Icon = icon;
            OpenWindow = openWindow;
        }

        public string Group { get; }
        public string Title { get; }
        public PackIconKind Icon { get; }
        public Func<FrameworkElement> CreatePage { get; }
        public Action<Window> OpenWindow { get; }
        /// <summary>
        /// True only when the window constructor was used with a non-null action.
        /// </summary>
        public bool OpensWindow => OpenWindow != null;
        /// <summary>
        /// Separate from CreatePage and settable from outside.
        /// </summary>
        public FrameworkElement Page { get; set; }
    }
}
