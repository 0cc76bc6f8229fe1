/*
 * Holds one shared routed UI command, OpenSearch, that views bind and invoke by reference.
 */
using System.Windows.Input;

namespace CalmeVia.Common
{
    public static class PosCommands
    {
        public static readonly RoutedUICommand OpenSearch = new RoutedUICommand("Open Search", "OpenSearch", typeof(PosCommands));
    }
}
