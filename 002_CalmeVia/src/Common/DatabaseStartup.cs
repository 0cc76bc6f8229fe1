/*
 * Prepares the database at startup: Run clears the Entity Framework initializer, applies pending
 * migrations, creates a table outside migrations, optionally seeds sample data, then inserts
 * required lookup rows. The order matters because the sample-data check reads the screen menu
 * table before InsertMinimumSetup can add a default menu, so an empty database still prompts. Each
 * step opens its own short-lived DataContext. AssignMissingBranchIds is separate and takes the
 * branch id from its caller.
 */
using EvvaTra.Domain;
using EvvaTra.Domain.Lib;
using EvvaTra.Domain.Migrations;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using System.Windows;

namespace CalmeVia.Common
{
    public static class DatabaseStartup
    {
        /// <summary>
        /// Upgrades the database schema when the model changed, then seeds bootstrap data the
        /// rebuilt server may not contain.
        /// </summary>
        public static void Run()
        {
            // Schema changes go through migrations only.
            Database.SetInitializer<DataContext>(null);

            // Runs before any other query so the schema matches the model. If an upgrade is
            // refused because it would lose data, Run either throws or keeps the old schema,
            // depending on the user's answer.
            UpgradeSchema();
            EnsureBranchPortionTable();

            bool needsSampleData;

            using (var context = new DataContext())
            {
                // Computed before seeding and before InsertMinimumSetup, since both can add a
                // screen menu and would hide an empty database.
                needsSampleData = !context.ScreenMenusList.Any();
            }

            if (needsSampleData &&
                ExMessageBox.Show("This database is empty.\nGenerate sample data (menu, items, tables)?", "CalmeVia",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Logger.Info("Generating sample data");
                SampleData.Generate();
            }

            new Initilize().InsertDefaultRecords();

            // Runs last so it only fills gaps: when sample data already created a branch, a screen
            // menu and a terminal, each check finds a row and adds nothing.
            InsertMinimumSetup();
        }

        /// <summary>
        /// Applies any pending code-first migration. AutomaticMigrationDataLossAllowed is
        /// disabled so an upgrade that would drop data throws instead of silently removing
        /// a column.
        /// </summary>
        private static void UpgradeSchema()
        {
            using (var context = new DataContext())
            {
                // Skips the migrator when the database exists and matches the model; passing false
                // keeps the check from throwing when the database carries no model metadata.
                if (context.Database.Exists() && context.Database.CompatibleWithModel(false))
                    return;
            }

            Logger.Info("Database schema is out of date; upgrading");

            var configuration = new Configuration();
            configuration.AutomaticMigrationDataLossAllowed = false;

            var migrator = new DbMigrator(configuration);

            try
            {
                // Update applies every pending migration up to the latest; failures other than
                // AutomaticDataLossException are not caught here and propagate out of Run.
                migrator.Update();
                Logger.Info("Database schema upgraded");
            }
            catch (AutomaticDataLossException ex)
            {
                Logger.Error(ex, "Schema upgrade refused because it would lose data");

                // Answering Yes returns with the schema unchanged and startup continues; any other
                // answer aborts startup with an exception.
                if (ExMessageBox.Show(
                        "The database needs an upgrade that would delete existing columns or data, so it was NOT applied.\n\nPlease contact support before continuing.\n\nContinue without upgrading?",
                        "Database upgrade", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                    != MessageBoxResult.Yes)
                {
                    throw new Exception("Database upgrade cancelled.");
                }
            }
        }

        /// <summary>
        /// Table introduced for hiding and repricing portions per branch. Created in place so an
        /// upgrade never loses data. Idempotent.
        /// </summary>
        private static void EnsureBranchPortionTable()
        {
            try
            {
                using (var context = new DataContext())
                {
                    // The OBJECT_ID guard makes the statement do nothing when the table already
                    // exists. The composite primary key allows one row per branch and portion
                    // pair, and new rows default to visible, no branch price and a price of 0.
                    context.Database.ExecuteSqlCommand(
                        "IF OBJECT_ID(N'dbo.TblBranchMenuItemPortions', N'U') IS NULL CREATE TABLE dbo.TblBranchMenuItemPortions (BranchId int NOT NULL, MenuItemPortionId int NOT NULL, IsVisible bit NOT NULL CONSTRAINT DF_TblBranchMenuItemPortions_IsVisible DEFAULT 1, UseBranchPrice bit NOT NULL CONSTRAINT DF_TblBranchMenuItemPortions_UseBranchPrice DEFAULT 0, BranchPrice decimal(18,2) NOT NULL CONSTRAINT DF_TblBranchMenuItemPortions_BranchPrice DEFAULT 0, CONSTRAINT PK_TblBranchMenuItemPortions PRIMARY KEY (BranchId, MenuItemPortionId))");
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, so startup goes on without the table.
                Logger.Error(ex, "Creating TblBranchMenuItemPortions failed");
            }
        }

        /// <summary>
        /// Lookup records the rebuilt server may not contain, guaranteed to exist.
        /// </summary>
        private static void InsertMinimumSetup()
        {
            using (var context = new DataContext())
            {
                // No ordering is given, so whichever branch the query returns first is the one the
                // terminal below is tied to.
                var branch = context.BranchsList.FirstOrDefault();

                if (branch == null)
                {
                    branch = new Branch { Name = "Default Branch", Code = 1 };
                    context.BranchsList.Add(branch);
                    // Saved at once so the store-generated Id is set before the terminal
                    // references branch.Id; the screen menu is saved for the same reason.
                    context.SaveChanges();
                }

                var screenMenu = context.ScreenMenusList.FirstOrDefault();

                if (screenMenu == null)
                {
                    screenMenu = new ScreenMenu
                    {
                        Name = "Menu",
                        CategoryColumnCount = 1,
                        CategoryColumnWidthRate = 25
                    };
                    context.ScreenMenusList.Add(screenMenu);
                    context.SaveChanges();
                }

                if (!context.TerminalsList.Any())
                {
                    // Added only when no terminal exists at all; it points at the branch and
                    // screen menu found or created above.
                    context.TerminalsList.Add(new Terminal
                    {
                        Name = "TERMINAL1",
                        screenManuId = screenMenu.Id,
                        BranchId = branch.Id,
                        AutoLogout = false
                    });
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Rows created before a BranchId column was added hold 0 and are invisible to the
        /// branch-filtered queries. Assigns them to this terminal's branch.
        /// </summary>
        public static void AssignMissingBranchIds(int branchId)
        {
            // Table names are fixed here and concatenated into the SQL; only the branch id is
            // passed as a parameter.
            string[] tables =
            {
                "TblOrders", "TblOrderModifiers", "TblPayments",
                "TblBusinessDates", "TblBO_BusinessDates",
                "TblTranMas", "TblTranDetail"
            };

            using (var context = new DataContext())
            {
                foreach (string table in tables)
                {
                    try
                    {
                        // Only rows still holding 0 change, so repeated calls leave assigned rows
                        // alone: with branchId 3, a row at 0 becomes 3 and a row at 2 stays 2.
                        context.Database.ExecuteSqlCommand(
                            "UPDATE " + table + " SET BranchId=@p0 WHERE BranchId=0", branchId);
                    }
                    catch (Exception ex)
                    {
                        // Each table is tried on its own; a failure is logged and the remaining
                        // tables are still updated.
                        Logger.Error(ex, "AssignMissingBranchIds failed for " + table);
                    }
                }
            }
        }
    }
}
