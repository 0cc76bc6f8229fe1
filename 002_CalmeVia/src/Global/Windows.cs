/*
 * Holds the shell window, used as Owner for dialogs; null until assigned.
 */
namespace CalmeVia.Global
{
    public static class Windows
    {
        public static ShellWindow shellWindow;
    }
}
