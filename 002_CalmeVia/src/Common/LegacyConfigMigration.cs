/*
 * Copies connection strings and appSettings entries from an older config file beside the
 * executable into this executable's config, then renames the old file so the copy happens once.
 * Missing sections are skipped, entries with an empty name or key are ignored, and a legacy entry
 * replaces any existing one with the same name. Any failure leaves the old file in place for
 * another try on the next start and is reported through the returned message.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CalmeVia.Common
{
    /// <summary>
    /// Takes over the connection strings and appSettings of the previous executable's config file
    /// (DynPOS.Pm.exe.config) into this executable's config, then renames the old file.
    /// </summary>
    public static class LegacyConfigMigration
    {
        public const string LegacyConfigName = "DynPOS.Pm.exe.config";

        /// <summary>
        /// Returns null on success or when there was nothing to do; otherwise a message explaining
        /// why the connection strings are missing.
        /// </summary>
        public static string Run()
        {
            string legacyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LegacyConfigName);

            // This is also the path taken on every start after a successful run, because by then
            // the file has been renamed.
            if (!File.Exists(legacyPath))
                return null;

            try
            {
                XElement root = XDocument.Load(legacyPath).Root;

                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                int connectionStrings = 0;
                int appSettings = 0;

                foreach (XElement add in root?.Element("connectionStrings")?.Elements("add")
                         ?? Enumerable.Empty<XElement>())
                {
                    string name = (string)add.Attribute("name");

                    if (string.IsNullOrEmpty(name))
                        continue;

                    // Removing first lets the legacy value replace an entry with the same name; a
                    // missing providerName defaults to the SqlClient provider.
                    config.ConnectionStrings.ConnectionStrings.Remove(name);
                    config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(
                        name,
                        (string)add.Attribute("connectionString") ?? "",
                        (string)add.Attribute("providerName") ?? "System.Data.SqlClient"));

                    connectionStrings++;
                }

                foreach (XElement add in root?.Element("appSettings")?.Elements("add")
                         ?? Enumerable.Empty<XElement>())
                {
                    string key = (string)add.Attribute("key");

                    if (string.IsNullOrEmpty(key))
                        continue;

                    config.AppSettings.Settings.Remove(key);
                    config.AppSettings.Settings.Add(key, (string)add.Attribute("value") ?? "");

                    appSettings++;
                }

                // Writing can fail when the program folder is not writable; the catch below turns
                // that into the returned message.
                config.Save(ConfigurationSaveMode.Modified);
                // Refreshing drops the cached sections so later reads in this process see the new
                // values.
                ConfigurationManager.RefreshSection("connectionStrings");
                ConfigurationManager.RefreshSection("appSettings");

                string archived = legacyPath + ".migrated";

                // File.Move throws when the destination exists, so an archive left by an earlier
                // run is removed first.
                if (File.Exists(archived))
                    File.Delete(archived);

                File.Move(legacyPath, archived);

                Logger.Info(string.Format(
                    "Settings taken over from {0}: {1} connection string(s), {2} app setting(s)",
                    LegacyConfigName, connectionStrings, appSettings));

                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Taking over " + LegacyConfigName + " failed");

                return "CalmeVia could not take over the settings of the previous version (" +
                    LegacyConfigName + ").\n" + ex.Message + "\n\n" +
                    "Start CalmeVia once as administrator, or copy the connection strings from " +
                    LegacyConfigName + " into CalmeVia.dll.config.";
            }
        }
    }
}
