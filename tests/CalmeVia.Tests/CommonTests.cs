/*
 * Tests the shared helpers that run without WPF or the database: which menu portions are offered
 * and at what price, the full path in a missing report error, the daily log file's line format,
 * and the one-time takeover of a legacy config file. The portion and log tests change static state
 * (PortionRules.Set, Global.Settings.ThisTerminal, CurrentCulture) and reset it in finally blocks
 * so later tests start from it unset. The log and config tests write real files, under
 * Logger.LogDirectory and the application base directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using CalmeVia.Common;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// The shared code of the program (Common/) that works without WPF and the database.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void OfferedPortionsFollowBranchThenScreenRulesAndPricePrecedence()
        {
            var small = new MenuItemPortion { Id = 1, PortionName = "Small", Price = 5.00m };
            var medium = new MenuItemPortion { Id = 2, PortionName = "Medium", Price = 5.50m };
            var large = new MenuItemPortion { Id = 3, PortionName = "Large", Price = 7.00m };
            var family = new MenuItemPortion { Id = 4, PortionName = "Family", Price = 9.00m };
            var kids = new MenuItemPortion { Id = 5, PortionName = "Kids", Price = 3.00m };
            var item = new MenuItem { menuItemPortions = new List<MenuItemPortion> { small, medium, large, family, kids } };
            // Branch rules are static and shared by every test, so the finally below resets them
            // with null. Small takes its branch price 4.50 because UseBranchPrice is true.
            // Medium's BranchPrice 1.00 is ignored because UseBranchPrice is false, so Medium
            // keeps 5.50.
            PortionRules.Set(new[]
            {
                new PortionRules.BranchRule { MenuItemPortionId = 1, IsVisible = true, UseBranchPrice = true, BranchPrice = 4.50m },
                new PortionRules.BranchRule { MenuItemPortionId = 2, IsVisible = true, UseBranchPrice = false, BranchPrice = 1.00m },
                new PortionRules.BranchRule { MenuItemPortionId = 4, IsVisible = false },
            });
            try
            {
                // Large has two screen rules and only the first, 6.00, is expected to count.
                // Family's screen rule marks it visible, but the branch has already hidden it.
                var screen = new[]
                {
                    new ScreenMenuItemPortion { MenuItemPortionId = 3, UseMenuPrice = true, MenuPrice = 6.00m },
                    new ScreenMenuItemPortion { MenuItemPortionId = 3, UseMenuPrice = true, MenuPrice = 1.00m },
                    new ScreenMenuItemPortion { MenuItemPortionId = 4, UseMenuPrice = false, IsVisible = true },
                    new ScreenMenuItemPortion { MenuItemPortionId = 5, IsVisible = false },
                };

                // Family is hidden by the branch (the screen cannot show it again), Kids by the screen;
                // the first screen rule of a portion counts.
                Assert.Equal(new[] { "Small 4.50", "Medium 5.50", "Large 6.00" },
                    PortionRules.Offered(item, screen).Select(p => p.Portion.PortionName + " " + p.Price.ToString("0.00", CultureInfo.InvariantCulture)));
                // A screen rule's menu price of 4.00 beats Small's branch price of 4.50, so the
                // screen price takes precedence over the branch price.
                Assert.Equal(4.00m, PortionRules.PriceOf(small, new ScreenMenuItemPortion { MenuItemPortionId = 1, UseMenuPrice = true, MenuPrice = 4.00m }));

                // The item passes because some of its portions are visible at the branch. An item
                // whose only portion is Family, hidden by the branch, does not pass. Null gives
                // false rather than an exception.
                Assert.True(PortionRules.BranchAllowsItem(item));
                Assert.False(PortionRules.BranchAllowsItem(new MenuItem { menuItemPortions = new List<MenuItemPortion> { family } }));
                Assert.False(PortionRules.BranchAllowsItem(null));
            }
            finally
            {
                PortionRules.Set(null);
            }
        }

        [Fact]
        public void MissingReportFileNamesItsFullPath()
        {
            // The lookup is expected to fail with the missing file's full path under the
            // application base directory, not just the bare name.
            var ex = Assert.Throws<FileNotFoundException>(() => ReportFiles.PathOf("NoSuchReport.rdlc"));
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoSuchReport.rdlc"), ex.FileName);
        }

        [Fact]
        public void LogGoesToTheDailyFileInGregorianDatesWithTheTerminalOnceKnown()
        {
            // A fresh GUID marks this run's lines, so lines left in the same daily file by earlier
            // runs do not match. Single then also checks that each message was written exactly
            // once.
            string run = Guid.NewGuid().ToString("N");
            CultureInfo before = CultureInfo.CurrentCulture;
            try
            {
                // ar-SA formats dates with the Umm al-Qura calendar by default. The assertions
                // below require Gregorian dates in the log all the same.
                CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
                Logger.Info(run + " no terminal");
                // Only lines logged after a terminal is known carry its id, as [T4]. The first
                // line was logged before that and has none.
                Global.Settings.ThisTerminal = new Terminal { Id = 4 };
                Logger.Warning(run + " terminal");
            }
            finally
            {
                // Reset so that other tests do not log with a terminal or format dates under
                // ar-SA.
                Global.Settings.ThisTerminal = null;
                CultureInfo.CurrentCulture = before;
            }

            // The file name is built with the invariant culture to match the Gregorian yyyy-MM-dd
            // name the logger is expected to use.
            string file = Path.Combine(Logger.LogDirectory, DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
            string[] lines = File.ReadAllLines(file);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[INFO\] " + run + " no terminal$", lines.Single(l => l.Contains(run + " no")));
            // The year is checked against DateTime.Now.Year, which is Gregorian. A Hijri year
            // written under ar-SA would fail to match.
            Assert.Matches(@"^" + DateTime.Now.Year + @"-\d\d-\d\d [0-9:.]+ \[WARN\] \[T4\] " + run + " terminal$", lines.Single(l => l.Contains(run + " terminal")));
        }

        [Fact]
        public void LegacyConfigIsTakenOverOnceAndArchived()
        {
            // The legacy file is placed in the application base directory, where Run looks for
            // LegacyConfigName.
            string legacy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LegacyConfigMigration.LegacyConfigName);
            File.WriteAllText(legacy,
                "<configuration><connectionStrings><add name=\"LegacyTestDb\" connectionString=\"Data Source=.;Initial Catalog=Old\" /></connectionStrings>" +
                "<appSettings><add key=\"LegacyTestKey\" value=\"42\" /></appSettings></configuration>");
            try
            {
                // The test expects Run to return null both after a successful takeover and when
                // there is nothing to take over.
                Assert.Null(LegacyConfigMigration.Run());

                Assert.Equal("Data Source=.;Initial Catalog=Old", ConfigurationManager.ConnectionStrings["LegacyTestDb"].ConnectionString);
                // The legacy entry has no providerName, so the takeover is expected to fill in
                // System.Data.SqlClient.
                Assert.Equal("System.Data.SqlClient", ConfigurationManager.ConnectionStrings["LegacyTestDb"].ProviderName);
                Assert.Equal("42", ConfigurationManager.AppSettings["LegacyTestKey"]);
                // The legacy file is renamed with a .migrated suffix rather than left in place,
                // which is why the second Run below finds nothing.
                Assert.False(File.Exists(legacy));
                Assert.True(File.Exists(legacy + ".migrated"));
                // Nothing left to take over on the next start.
                Assert.Null(LegacyConfigMigration.Run());
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this cleanup works whichever
                // of the two names exists.
                File.Delete(legacy);
                File.Delete(legacy + ".migrated");
            }
        }
    }
}
