/*
 * Backs the owner's maintenance page. Four commands run a database check, a restart and two
 * destructive resets, and each result is appended to a timestamped on-screen log and to the
 * application logger. Both resets first pass Authorize, which needs the master password and the
 * word CLEAR typed in. They then ask Yes/No unless SkipConfirmDialogs is set and run their raw SQL
 * inside one database transaction. Clearing the menu is refused while any ticket or order exists,
 * so transactions have to be cleared first. After a successful reset both input fields are
 * emptied, so the next reset needs them entered again.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Menu;
using System;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Maintenance actions for the owner (master password):
    /// database check, restart and the two reset actions (clear transactions / clear menu).
    /// </summary>
    public class ToolsViewModel : ViewModelBase, ISetupPageViewModel, IDisposable
    {
        /// <summary>
        /// Bound from the page and read only by Authorize; emptied only after a reset succeeds.
        /// </summary>
        private string _masterPassword;
        private string _confirmText;
        /// <summary>
        /// Starts empty rather than null so Write can append to it directly.
        /// </summary>
        private string _log = "";

        public ToolsViewModel()
        {
            // The command parameter is ignored; each command calls its method, and authorization
            // happens inside the reset methods themselves.
            CheckDatabaseCommand = new ActionCommand(_ => CheckDatabase());
            RestartCommand = new ActionCommand(_ => Restart());
            ClearTransactionsCommand = new ActionCommand(_ => ClearTransactions());
            ClearMenuCommand = new ActionCommand(_ => ClearMenu());
        }

        public ICommand CheckDatabaseCommand { get; }
        public ICommand RestartCommand { get; }
        public ICommand ClearTransactionsCommand { get; }
        public ICommand ClearMenuCommand { get; }

        /// <summary>
        /// Only Write changes the log; each change raises a notification so a bound text box
        /// refreshes.
        /// </summary>
        public string Log { get => _log; private set { _log = value; OnPropertyChanged(nameof(Log)); } }

        public string MasterPassword
        {
            get => _masterPassword;
            set { _masterPassword = value; OnPropertyChanged(nameof(MasterPassword)); }
        }

        public string ConfirmText
        {
            get => _confirmText;
            set { _confirmText = value; OnPropertyChanged(nameof(ConfirmText)); }
        }

        /// <summary>
        /// When set, the Yes/No confirmation dialogs are not shown.
        /// </summary>
        public bool SkipConfirmDialogs { get; set; }

        /// <summary>
        /// Both are empty: each method opens and disposes its own DataContext, so nothing is loaded
        /// up front or held between calls.
        /// </summary>
        public void EnsureLoaded() { }

        public void Dispose() { }

        /// <summary>
        /// Each line gets the local time as a prefix, e.g. "14:05:09  Done.", and ends with a
        /// newline; the logger receives the same text prefixed "Tools: ".
        /// </summary>
        private void Write(string line)
        {
            Log += DateTime.Now.ToString("HH:mm:ss") + "  " + line + Environment.NewLine;
            Logger.Info("Tools: " + line);
        }

        /// <summary>
        /// Looks at the database and brings it in line with the code, so it is safe to run at any time.
        /// </summary>
        public void CheckDatabase()
        {
            // Any failure is caught, logged and written as an ERROR line; steps that ran before
            // it, such as a rename or a new index, stay applied because no transaction wraps them.
            try
            {
                using (var db = new DataContext())
                {
                    Write("Checking database...");

                    // Older databases still name the layout column DineInTableLayoutId.
                    bool hasOldColumn = db.Database.SqlQuery<int>(
                        "SELECT COUNT(*) FROM sys.columns WHERE object_id = OBJECT_ID('TblEntityLayoutItems') AND name = 'DineInTableLayoutId'")
                        .Single() > 0;
                    // Each query counts matching rows in sys.columns, so a result above 0 means
                    // the column exists.
                    bool hasNewColumn = db.Database.SqlQuery<int>(
                        "SELECT COUNT(*) FROM sys.columns WHERE object_id = OBJECT_ID('TblEntityLayoutItems') AND name = 'EntityLayoutId'")
                        .Single() > 0;
                    // Renames only when the old name is present and the new one absent; if both
                    // exist or neither does, nothing changes and the OK line is written.
                    if (hasOldColumn && !hasNewColumn)
                    {
                        db.Database.ExecuteSqlCommand(
                            "EXEC sp_rename 'TblEntityLayoutItems.DineInTableLayoutId', 'EntityLayoutId', 'COLUMN'");
                        Write("Renamed TblEntityLayoutItems.DineInTableLayoutId to EntityLayoutId.");
                    }
                    else Write("Table layout columns: OK.");

                    // Voucher numbers must be unique per branch.
                    bool uniqueExists = db.Database.SqlQuery<int>(
                        "SELECT COUNT(*) FROM sys.indexes WHERE name = 'UX_TblTickets_Branch_VchNo_Filtered' " +
                        "AND object_id = OBJECT_ID('TblTickets')").Single() > 0;
                    // The check is by index name only, so any index with this name counts as
                    // present.
                    if (uniqueExists) Write("Unique voucher number index: present.");
                    else
                    {
                        // Creating the index would fail on duplicates: report them instead.
                        var duplicates = db.Database.SqlQuery<string>(
                            "SELECT TOP 20 CAST(BranchId AS varchar(10)) + '/' + CAST(VchNo AS varchar(20)) + ' x' + CAST(COUNT(*) AS varchar(10)) " +
                            "FROM TblTickets WHERE VchNo > 0 GROUP BY BranchId, VchNo HAVING COUNT(*) > 1").ToList();
                        // Each entry reads branch/voucher xcount, e.g. branch 2 with voucher 15 on
                        // three tickets gives "2/15 x3"; at most 20 groups are listed.
                        if (duplicates.Count > 0)
                            Write("Unique voucher number index NOT created: duplicate voucher numbers exist (branch/vch x count): "
                                + string.Join(", ", duplicates) + ". Contact support to correct them.");
                        else
                        {
                            // The WHERE VchNo > 0 filter keeps tickets with voucher 0 or below out
                            // of the index, so any number of them may share a value.
                            db.Database.ExecuteSqlCommand(
                                "CREATE UNIQUE NONCLUSTERED INDEX UX_TblTickets_Branch_VchNo_Filtered " +
                                "ON TblTickets(BranchId, VchNo) WHERE VchNo > 0");
                            Write("Unique voucher number index created.");
                        }
                    }

                    // Rows without a branch are assigned to this branch.
                    if (Settings.ThisBranch != null)
                    {
                        // Runs only when this branch is known; with no branch set the step is
                        // skipped without a log line.
                        DatabaseStartup.AssignMissingBranchIds(Settings.ThisBranch.Id);
                        Write("Rows without a branch assigned to '" + Settings.ThisBranch.Name + "'.");
                    }

                    int tickets = db.TicketsList.Count();
                    int openTickets = db.TicketsList.Count(x => !x.IsClosed);
                    int menuItems = db.menuItemsList.Count();
                    // sys.database_files reports size in 8 KB pages summed over data and log
                    // files, so 12800 pages gives 12800 * 8 / 1024 = 100.0 MB.
                    string sizeMb = db.Database.SqlQuery<string>(
                        "SELECT CAST(CAST(SUM(size) * 8.0 / 1024 AS decimal(10,1)) AS varchar(20)) + ' MB' FROM sys.database_files").Single();

                    Write($"Tickets: {tickets} ({openTickets} open), menu items: {menuItems}, database size: {sizeMb}.");
                    Write("Done.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Database check failed");
                Write("ERROR: " + ex.Message);
            }
        }

        private void Restart()
        {
            // With SkipConfirmDialogs set, the restart happens at once with no question.
            if (!SkipConfirmDialogs
                && ExMessageBox.Show("Restart CalmeVia now?", "Restart", MessageBoxButton.YesNo,
                                     MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            RestartApplication();
        }

        public static void RestartApplication()
        {
            // The new process is the same executable as this one, taken from the running process's
            // main module.
            string exe = Process.GetCurrentProcess().MainModule.FileName;
            Logger.Info("Restarting CalmeVia");
            // cmd pings the local host three times as a delay of about two seconds, then launches
            // the executable, so the new instance starts after this one has begun shutting down;
            // the empty quoted argument is the window title start expects before a quoted path.
            Process.Start(new ProcessStartInfo("cmd.exe",
                $"/c ping 127.0.0.1 -n 3 > nul & start \"\" \"{exe}\"")
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            });
            // The command window is hidden, so the user only sees the application close and
            // reopen.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Checks the master password first, then the confirmation text; the first failing check
        /// shows its own warning titled with what and returns false. Null in either field counts as
        /// empty.
        /// </summary>
        private bool Authorize(string what)
        {
            if (!StaticFunctions.IsMasterLoggin(MasterPassword ?? ""))
            {
                MyMessageBox.MyWarning("Enter today's master password first.", what);
                return false;
            }

            // Trimmed, then compared exactly: " CLEAR " passes, "Clear" and "clear" fail.
            if (!string.Equals((ConfirmText ?? "").Trim(), "CLEAR", StringComparison.Ordinal))
            {
                MyMessageBox.MyWarning("Type CLEAR (capital letters) in the confirmation box first.", what);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes ALL transactions (tickets, orders, payments, cash book, compliments,
        /// business dates and ZATCA responses), restarts numbering from 1 and leaves the
        /// menu untouched. Entities (tables) are freed so they can be used again.
        /// </summary>
        public bool ClearTransactions()
        {
            // Authorization runs before the database is opened, so a refused request touches
            // nothing.
            if (!Authorize("Clear transactions"))
                return false;

            try
            {
                using (var db = new DataContext())
                {
                    // Counted before the prompt so the message can state how many tickets and
                    // ZATCA records will go.
                    int tickets = db.TicketsList.Count();
                    int invoices = db.ZatcaResponseList.Count();

                    string prompt =
                        $"This permanently deletes {tickets} ticket(s) with all orders, payments, cash book entries, compliments, business dates, online (API) orders and {invoices} ZATCA invoice record(s), and restarts numbering.\n\n"
                        + "NEVER do this in a live store whose invoices were reported to ZATCA.\n"
                        + "Make a database backup first.\n\nContinue?";

                    // Answering No returns false without emptying the password or confirmation
                    // fields.
                    if (!SkipConfirmDialogs
                        && ExMessageBox.Show(prompt, "Clear all transactions", MessageBoxButton.YesNo,
                                             MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        return false;

                    // Children first; Ticket_Id on clients and self-parent on modifiers are
                    // cleared to break the reference cycles without cascades.
                    using (var tran = db.Database.BeginTransaction())
                    {
                        // Order matters: rows pointing at tickets, orders or other rows go before
                        // their targets. Clients keep their rows but lose the ticket link.
                        // Modifier self-links are nulled before the modifier rows are deleted, so
                        // no delete hits a reference still in use. The last statement resets every
                        // entity to unopened state 0 so tables can be reused.
                        var statements = new[]
                        {
                            "UPDATE TblClients SET Ticket_Id = NULL WHERE Ticket_Id IS NOT NULL",
                            "UPDATE TblOrderModifiers SET ParentOrderModifierId = NULL WHERE ParentOrderModifierId IS NOT NULL",
                            "DELETE FROM TblOrderModifiers",
                            "DELETE FROM TblTicketCompliments",
                            "DELETE FROM TblPayments",
                            "DELETE FROM TblCashBook",
                            "DELETE FROM TblOrders",
                            "DELETE FROM TblApiOrderModifierItems",
                            "DELETE FROM TblApiOrderModifiers",
                            "DELETE FROM TblApiOrderItems",
                            "DELETE FROM TblApiOrders",
                            "DELETE FROM TblZatcaResponse",
                            "DELETE FROM TblTickets",
                            "DELETE FROM TblBusinessDates",
                            "UPDATE TblEntities SET Opened = 0, OpenedTermId = 0, EntityState = 0, EntitySubState = 0"
                        };
                        foreach (string sql in statements)
                            db.Database.ExecuteSqlCommand(sql);

                        // RESEED to 0 makes the next row in each of these six tables get identity
                        // 1; the other cleared tables keep their current counters.
                        foreach (string table in new[] { "TblPayments", "TblCashBook", "TblOrderModifiers", "TblOrders", "TblTickets", "TblBusinessDates" })
                            db.Database.ExecuteSqlCommand($"DBCC CHECKIDENT ('{table}', RESEED, 0)");

                        // Until Commit all statements share one transaction; if any throws,
                        // disposing the uncommitted transaction rolls every step back.
                        tran.Commit();
                    }

                    Write($"All transactions cleared ({tickets} tickets). Restart CalmeVia before selling.");
                    Logger.Warning($"Tools: ALL TRANSACTIONS CLEARED by {Settings.ThisUser?.Name ?? "master"} ({tickets} tickets)");
                }

                // Emptied only on success, so another reset must be authorized again.
                MasterPassword = "";
                ConfirmText = "";
                return true;
            }
            catch (Exception ex)
            {
                // Failures from counting, the prompt or the SQL all land here; the method returns
                // false and the inputs keep their text.
                Logger.Error(ex, "Clear transactions failed");
                Write("ERROR (nothing was deleted): " + ex.Message);
                MyMessageBox.MyErrorMessage("Clearing failed and was rolled back:\n" + ex.Message, "");
                return false;
            }
        }

        /// <summary>
        /// Deletes the whole menu (items, portions, groups, modifier groups and category
        /// buttons). Refused while any ticket exists - clear transactions first.
        /// </summary>
        public bool ClearMenu()
        {
            // Same two checks as for clearing transactions, under this action's title.
            if (!Authorize("Clear menu and items"))
                return false;

            try
            {
                using (var db = new DataContext())
                {
                    // Any order or ticket blocks the clear, and the check runs before the count
                    // and the prompt, so nothing is asked or deleted.
                    if (db.OrdersList.Any() || db.TicketsList.Any())
                    {
                        MyMessageBox.MyWarning(
                            "There are tickets in the database. Clearing the menu would damage their history.\n" +
                            "Clear all transactions first (test databases only).",
                            "Clear menu and items");
                        return false;
                    }

                    // Used only for the prompt and the log messages.
                    int items = db.menuItemsList.Count();

                    string prompt =
                        $"This permanently deletes {items} menu item(s) with portions, product groups, modifier groups and all menu category buttons.\n"
                        + "Screen menus, eligible groups (emptied), compliments and printers are kept.\n\nContinue?";

                    if (!SkipConfirmDialogs
                        && ExMessageBox.Show(prompt, "Clear menu and items", MessageBoxButton.YesNo,
                                             MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        return false;

                    using (var tran = db.Database.BeginTransaction())
                    {
                        // Screen menu item portions and items go first. DefaultCategoryId is
                        // nulled so the screen menus keep their rows while their categories are
                        // deleted. Emptying the portion-to-eligible-group link table leaves the
                        // eligible groups in place with no members. Modifier group items precede
                        // their groups, and portions precede items, which precede item groups.
                        foreach (string sql in new[]
                        {
                            "DELETE FROM TblScreenMenuItemPortions",
                            "DELETE FROM TblScreenMenuItem",
                            "UPDATE TblScreenMenu SET DefaultCategoryId = NULL",
                            "DELETE FROM TblScreenMenuCategories",
                            "DELETE FROM TblMenuItemIngredients",
                            "DELETE FROM MenuItemPortionEligibleItemGroups",
                            "DELETE FROM TblModifierGroupItems",
                            "DELETE FROM TblModifierGroups",
                            "DELETE FROM TblMenuItemPortions",
                            "DELETE FROM TblMenuItems",
                            "DELETE FROM TblMenuItemGroups",
                        })
                            db.Database.ExecuteSqlCommand(sql);

                        // As with transactions, the next row in each listed table gets identity 1.
                        foreach (string table in new[]
                        {
                            "TblScreenMenuItem", "TblScreenMenuCategories", "TblMenuItemIngredients",
                            "TblModifierGroupItems", "TblModifierGroups", "TblMenuItemPortions",
                            "TblMenuItems", "TblMenuItemGroups"
                        })
                            db.Database.ExecuteSqlCommand($"DBCC CHECKIDENT ('{table}', RESEED, 0)");

                        tran.Commit();
                    }

                    // The default eligible group "AllItems" is recreated when it is missing.
                    if (!db.EligibleItemGroupsList.Any(x => x.Name == "AllItems"))
                    {
                        // Runs after the commit as its own save, and only when no group named
                        // "AllItems" exists.
                        db.EligibleItemGroupsList.Add(new EligibleItemGroup
                        {
                            Name = "AllItems",
                            AltName = "AllItems",
                            IsActive = true
                        });
                        db.SaveChanges();
                    }

                    Write($"Menu cleared ({items} items). Restart CalmeVia.");
                    Logger.Warning($"Tools: MENU CLEARED by {Settings.ThisUser?.Name ?? "master"} ({items} items)");
                }

                // Reset only after success, like ClearTransactions.
                MasterPassword = "";
                ConfirmText = "";
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Clear menu failed");
                Write("ERROR (nothing was deleted): " + ex.Message);
                MyMessageBox.MyErrorMessage("Clearing failed and was rolled back:\n" + ex.Message, "");
                return false;
            }
        }
    }
}
