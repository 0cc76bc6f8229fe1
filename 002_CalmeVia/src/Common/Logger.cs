/*
 * Appends one line per entry to a daily file, each with a timestamp, a level, and the current
 * terminal and user ids when set. The directory is probed and chosen once, on first write, and a
 * shared lock keeps concurrent writers in the process from interleaving lines. Every failure
 * inside Write is swallowed.
 */
using CalmeVia.Global;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CalmeVia.Common
{
    /// <summary>
    /// File logging for the POS client. Every entry is timestamped and tagged with the active
    /// terminal and operator, so a field failure can be traced through date/terminal/user.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Serialises appends within this process.
        /// </summary>
        private static readonly object _lock = new object();
        private static string _logDirectory;

        /// <summary>
        /// The executable's folder is not necessarily writable. Falls back to
        /// LocalApplicationData and finally the temp directory.
        /// </summary>
        public static string LogDirectory
        {
            get
            {
                // Resolved on first use and cached, so a directory that later becomes unwritable
                // is not probed again; writes then fail silently.
                if (_logDirectory == null)
                    _logDirectory = ResolveLogDirectory();

                return _logDirectory;
            }
        }

        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        public static void Warning(string message)
        {
            Write("WARN", message, null);
        }

        public static void Error(string message)
        {
            Write("ERROR", message, null);
        }

        /// <summary>
        /// With the default empty message, no separator is written and the line carries just the
        /// exception text.
        /// </summary>
        public static void Error(Exception ex, string message = "")
        {
            Write("ERROR", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            try
            {
                var line = new StringBuilder();
                // A line reads timestamp, [LEVEL], then [T<id>] and [U<id>] when set, the message,
                // and for errors ' | ' plus the exception text.
                line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                line.Append(" [").Append(level).Append("] ");

                if (Settings.ThisTerminal != null)
                    line.Append("[T").Append(Settings.ThisTerminal.Id).Append("] ");

                if (Settings.ThisUser != null)
                    line.Append("[U").Append(Settings.ThisUser.Id).Append("] ");

                line.Append(message);

                if (ex != null)
                {
                    if (!string.IsNullOrEmpty(message))
                        line.Append(" | ");

                    line.Append(ex.ToString());
                }

                line.AppendLine();

                // One file per local day, named by date, so entries written after midnight start a
                // new file.
                string path = Path.Combine(LogDirectory, DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");

                lock (_lock)
                {
                    File.AppendAllText(path, line.ToString(), Encoding.UTF8);
                }
            }
            catch
            {
                // Logging must never take the POS down.
            }
        }

        private static string ResolveLogDirectory()
        {
            string[] candidates =
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"),
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "CalmeVia", "Logs")
            };

            foreach (string dir in candidates)
            {
                try
                {
                    Directory.CreateDirectory(dir);

                    // Creating a directory can succeed where writing cannot, so a throwaway file
                    // proves the folder is writable before it is chosen.
                    string probe = Path.Combine(dir, ".write-test");
                    File.WriteAllText(probe, "");
                    File.Delete(probe);

                    return dir;
                }
                catch
                {
                }
            }

            // Reached only when both candidates fail the probe; the temp path itself is not
            // tested.
            return Path.GetTempPath();
        }
    }
}
