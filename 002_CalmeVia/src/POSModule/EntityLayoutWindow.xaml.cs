/*
 * Builds the point-of-sale screen with one tab for each entity layout assigned to this terminal.
 * Each tab holds a table-service, quick-service or delivery control, and a 30-second timer writes
 * the open-ticket count into the quick-service and delivery tab headers. The constructor reads the
 * ZATCA settings from the ini file: in phase 2 it shows the report button and, if auto-submit is
 * on, starts a second timer that reports one pending ticket per tick. The shared flag
 * Settings.ZatchaReporting keeps that tick and the manual reporting window from running at the
 * same time. Drawer buttons check the user's role unless the master user is logged in, then open
 * dialogs owned by the shell window.
 */
using CalmeVia.Common;
using CalmeVia.TicketModule;
using CalmeVia.UserModule;
using CalmeVia.ReportModule;
using CalmeVia.SetupModule;
using CalmeVia.Global;
using CalmeVia.Zatca;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using Public_Lib;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for EntityLayoutWindow.xaml
    /// </summary>
    public partial class EntityLayoutWindow : UserControl
    {
        /// <summary>
        /// Ini reader, used only in the constructor to load the ZATCA keys.
        /// </summary>
        Class_Ini ObjIni = new Class_Ini();
        /// <summary>
        /// ZatcaPhase is compared with Phase2, and ZatcaAutoSubmitTickets must equal 1 to start
        /// auto-submission; both read as 0 when their key is absent.
        /// </summary>
        int ZatcaPhase = 0, ZatcaAutoSubmitTickets =0;
        /// <summary>
        /// Seconds between auto-submit ticks; 30 when the ini key is absent.
        /// </summary>
        int ZatcaAutoSubmitIntreval = 30;
        /// <summary>
        /// Read once in the constructor; the pending-ticket query only considers tickets whose Id
        /// is greater than this value.
        /// </summary>
        int ZatcaLastTicketId = 0;
        CalmeViaZatcaLib calmeViaZatcaLib = new CalmeViaZatcaLib();
        /// <summary>
        /// Only created in phase 2 with auto-submit enabled, otherwise it stays null.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _zatcaAutoSubmitTimer;
        /// <summary>
        /// Set by the end-of-day handler so that ShowEndofDayFeedBackAction can write progress into
        /// it.
        /// </summary>
        PopupWaiting popupWaiting;
        ShellViewModel _viewModel;
        /// <summary>
        /// Long-lived context shared by LoadEntityLayouts and UpdateOrderCount on the UI thread;
        /// the auto-submit tick opens its own context inside Task.Run rather than using this one
        /// from a worker thread.
        /// </summary>
        EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();
        public EntityLayoutWindow(ShellViewModel viewModel)
        {
            
            InitializeComponent();
            this.DataContext = viewModel;
            _viewModel = viewModel; // ✅ store separate reference

            // Settings.ThisBranch, ThisTerminal and DOB must already be set, or these lines throw.
            StatusBtnBranchName.Content = "Branch: " + Settings.ThisBranch.Name;
            StatusBtnTerminalName.Content = "Terminal: " + Settings.ThisTerminal.Name;
            StatusBtnDOB.Content = "DOB: " + Settings.DOB.ToString("dd-MMM-yyyy");
            // Shows the current licence state right away, then follows later changes through the
            // StatusChanged event.
            ShowLicence(Licensing.LicenceManager.Current);
            Licensing.LicenceManager.StatusChanged += ShowLicence;
            ZatcaPhase = ObjIni.ReadInteger("ZATCA", "PHASE", 0);
            ZatcaLastTicketId = ObjIni.ReadInteger("ZATCA", "LASTTKTID", 0);
            ZatcaAutoSubmitTickets = ObjIni.ReadInteger("ZATCA", "AUTOSUBMITTICKETS", 0);
            ZatcaAutoSubmitIntreval = ObjIni.ReadInteger("ZATCA", "AUTOSUBMITINTREVAL", 30);
            BtnZatcaReport.Visibility = Visibility.Hidden;
            // The report button stays hidden for every phase other than Phase2.
            if (ZatcaPhase == (int)TaldaVel.Models.Common.Enums.ZatcaPhase.Phase2 ) {

                BtnZatcaReport.Visibility = Visibility.Visible;

                if (ZatcaAutoSubmitTickets == 1) {

                    _zatcaAutoSubmitTimer = new System.Windows.Threading.DispatcherTimer();
                    // With the default of 30, one pending ticket is attempted every 30 seconds.
                    _zatcaAutoSubmitTimer.Interval = TimeSpan.FromSeconds(ZatcaAutoSubmitIntreval);
                    _zatcaAutoSubmitTimer.Tick += _zatcaAutoSubmitTimer_Tick;
                    _zatcaAutoSubmitTimer.Start();

                }
            }
            // The timer field is initialised at its declaration, so it already exists here. The
            // tabs are still empty, so this UpdateOrderCount call changes no header; the counts
            // appear once LoadEntityLayouts fills the tabs.
            timer.Interval = TimeSpan.FromSeconds(30);
            timer.Tick += timer_Tick;
            UpdateOrderCount();
            timer.Start();
        }

        /// <summary>
        /// Each tick looks up at most one unreported ticket and submits it. Failures only show a
        /// snackbar message, and the same ticket stays eligible for the next tick.
        /// </summary>
        private async void _zatcaAutoSubmitTimer_Tick(object sender, EventArgs e)
        {
            if (Settings.PausedZatchaAutoReporting)
                return;

            // IsUserBusyWithOrder currently returns false, so only the pause flag and an ongoing
            // report block a tick.
            if (Settings.ZatchaReporting || IsUserBusyWithOrder())
                return;

            // Set before the first await so that a tick firing while this one is suspended sees
            // the flag and returns; the finally block clears it on every path.
            Settings.ZatchaReporting = true;

            try
            {
                EvvaTra.Domain.Models.Ticket.Ticket pendingTicket = null;

                try
                {
                    pendingTicket = await Task.Run(() =>
                    {
                        using (var db = new EvvaTra.Domain.DataContext())
                        {
                            // Allows the query up to 240 seconds.
                            db.Database.CommandTimeout = 240;

                            // Picks the ticket with the lowest voucher number that: belongs to a
                            // closed business date, has a non-zero voucher, has an Id above
                            // ZatcaLastTicketId and has at least one order. It must also lack a
                            // response row with StatusCode 200 and IsSuccess 1, so tickets with
                            // only failed responses are retried.
                            string sql = @"SELECT TOP 1 T.*
FROM TblTickets T
JOIN TblBusinessDates BD ON T.DOB = BD.DOB
WHERE BD.IsClosed = 1 
    AND T.VchNo != 0
    AND T.Id > @lastId
    AND EXISTS (SELECT 1 FROM TblOrders O WHERE O.TicketId = T.Id)
    AND NOT EXISTS (
        SELECT 1 FROM TblZatcaResponse ZR 
        WHERE ZR.TicketId = T.Id AND ZR.StatusCode = 200 AND ZR.IsSuccess = 1
    )
ORDER BY T.VchNo ASC;";

                            // The last id is passed as a SQL parameter; FirstOrDefault yields null
                            // when no row matches.
                            return db.Database.SqlQuery<EvvaTra.Domain.Models.Ticket.Ticket>(sql, new System.Data.SqlClient.SqlParameter("@lastId", ZatcaLastTicketId))
                                      .FirstOrDefault();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Failed to fetch ticket from DB - show error, but don't proceed
                    MainSnackbar.MessageQueue.Enqueue(
                        $"ZATCA check failed: {ex.Message}",
                        null, null, null, false, true, TimeSpan.FromSeconds(3));
                    // Returning here still runs the outer finally, which clears the reporting
                    // flag.
                    return;
                }

                // Nothing is pending, so the tick ends quietly.
                if (pendingTicket == null)
                    return;

                MainSnackbar.MessageQueue.Enqueue(
                    $"Submitting ticket {pendingTicket.TicketFullNumber} (DOB:{pendingTicket.DOB:dd-MM-yyyy}) to ZATCA...",
                    null, null, null,
                    false, true,
                    TimeSpan.FromSeconds(2));

                string resultMessage;
                try
                {
                    // The submission runs on a worker thread. A false result and an exception
                    // produce different messages, and neither stops the timer.
                    bool success = await Task.Run(() => calmeViaZatcaLib.ReportSingleSimplifiedTaxTicket(pendingTicket.Id));
                    resultMessage = success ? "Ticket submitted to ZATCA" : "ZATCA submission failed";
                }
                catch (Exception ex)
                {
                    // Don't crash - will retry on next tick
                    resultMessage = "ZATCA Error: " + ex.Message;
                }

                MainSnackbar.MessageQueue.Enqueue(
                    resultMessage,
                    null, null, null,
                    false, true,
                    TimeSpan.FromSeconds(3));
            }
            finally
            {
                // Releases the flag so that the next tick or the manual report button can proceed.
                Settings.ZatchaReporting = false;
            }
        }
        /// <summary>
        /// Always returns false at present.
        /// </summary>
        private bool IsUserBusyWithOrder()
        {
            return false;
        }


        /// <summary>
        /// Rebuilds every tab from scratch, so calling it again discards the existing layout
        /// controls and their state.
        /// </summary>
        public void LoadEntityLayouts()
        {
            EntityLayoutTab.Items.Clear();

            // Only the layouts linked to this terminal's Id are shown, in the order the query
            // returns them.
            var TermEntityLayouts = db.TerminalEntityLayoutsList.Where(x => x.TerminalId == Settings.ThisTerminal.Id).ToList();

            foreach (var terminal_layout in TermEntityLayouts) {
                var Layout = db.EntityLayoutsList.Where(x => x.Id == terminal_layout.EntityLayoutId).SingleOrDefault();
                // Tag keeps the layout object so that UpdateOrderCount can later find its type and
                // entity ids.
                TabItem tabItem = new TabItem
                {
                    Header = new HeaderedContentControl
                    {
                        Content = Settings.IsLocalLanguage ? Layout.AlternateName ?? "" : Layout.Name ?? "",
                        Margin = new Thickness(5)
                    },
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Tag = Layout
                };
                tabItem.SetResourceReference(TabItem.StyleProperty, "TabItemHeaderStyle");
                // The tab is added before its type is checked, so an unrecognised type leaves an
                // empty tab after the error message.
                EntityLayoutTab.Items.Add(tabItem);

                if (Layout.EntityLayoutType == EvvaTra.MyEnums.enEntityLayoutType.TableService)
                {
                    GenerateTableServiceLayout(Layout, tabItem);
                }
                else if (Layout.EntityLayoutType == EvvaTra.MyEnums.enEntityLayoutType.QuickService)
                {
                    GenerateQuickServiceLayout(Layout, tabItem);
                }
                else if (Layout.EntityLayoutType == EvvaTra.MyEnums.enEntityLayoutType.Delivery)
                {
                    GenerateDeliveryLayout(Layout, tabItem);
                }
                else
                {
                    MyMessageBox.MyErrorMessage("Failed to load entity type " + Layout.EntityLayoutType.ToString(), "");
                    continue;
                }
            }
            

            // Runs after the loop so that the single-tab check sees the final tab count.
            HideTabHeaderIfSingle();
            UpdateOrderCount();
        }

        private void GenerateTableServiceLayout(EvvaTra.Domain.Models.Settings.EntityLayout Layout, TabItem tabItem)
        {
            // Table-service controls get no callback, and their tab header never shows a count.
            var control = new TableServiceLayoutControl(Layout);
            tabItem.Content = control;
        }

        private void GenerateQuickServiceLayout(EvvaTra.Domain.Models.Settings.EntityLayout Layout, TabItem tabItem)
        {
            // UpdateOrderCount is handed over as a callback so the control can refresh the header
            // counts itself.
            var control = new QuickServiceLayoutControl(Layout, UpdateOrderCount);
            tabItem.Content = control;
        }
        private void GenerateDeliveryLayout(EvvaTra.Domain.Models.Settings.EntityLayout Layout, TabItem tabItem)
        {
            var control = new DeliveryServiceLayoutControl(Layout, UpdateOrderCount);
            tabItem.Content = control;
        }

     
        /// <summary>
        /// With exactly one tab, every tab item is collapsed so no tab strip appears. With zero or
        /// several tabs, items are made visible. Either way the whole ItemContainerStyle is
        /// replaced.
        /// </summary>
        void HideTabHeaderIfSingle()
        {
            if (EntityLayoutTab.Items.Count == 1)
            {
                var style = new Style
                {
                    Setters = { new Setter(VisibilityProperty, Visibility.Collapsed) }
                };

                EntityLayoutTab.ItemContainerStyle = style;
                
                return;
            }
            var stylev = new Style
            {
                Setters = { new Setter(VisibilityProperty, Visibility.Visible) }
            };

            EntityLayoutTab.ItemContainerStyle = stylev;
            


        }

        #region Drawer

        /// <summary>
        /// Clears the signed-in user and master flag, then lets the view model return to the login
        /// state.
        /// </summary>
        private void BtnLogOut_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            Settings.ThisUser = null;
            Settings.IsMasterLogged = false;
            Settings.CurrentUserName = "";
            _viewModel.RefreshLogin();
        }

        #endregion Drawer


        private void BtnListTicket_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            // Same pattern as the other drawer buttons: the master user skips the check, and
            // anyone else needs the named permission for their role.
            if (!Settings.IsMasterLogged)
            {
                if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "MainTicketsList"))
                {
                    ExMessageBox.Show($"Sorry {Settings.ThisUser.Name}.\nYou are not authorized!!!");
                    return;
                }
            }
            TicketListWindow w = new TicketListWindow();
            w.Owner = Global.Windows.shellWindow;
            w.ShowDialog();
        }

        /// <summary>
        /// Runs end of day for the current business date and terminal. On success the application
        /// shuts down; a false result just closes the progress popup.
        /// </summary>
        private async void BtnEndOfDay_Click(object sender, RoutedEventArgs e)
        {

            if (!Settings.IsMasterLogged)
            {
                if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "CloseBusinessDate"))
                {
                    ExMessageBox.Show($"Sorry {Settings.ThisUser.Name}.\nYou are not authorized!!!");
                    return;
                }
            }

            if (ExMessageBox.Show("Are you sure?", "Question", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }

            ActionTickets actionTickets = new ActionTickets();
            // Assigned before EndOfDay starts so that its feedback callback has a popup to update.
            popupWaiting = new PopupWaiting("Processing End of Day", "Please wait...");
            popupWaiting.Owner = Global.Windows.shellWindow;

            try
            {
                popupWaiting.Show();
                // ShowEndofDayFeedBackAction is passed in as the progress callback.
                if (await actionTickets.EndOfDay(ShowEndofDayFeedBackAction, Settings.DOB, Settings.ThisTerminal.Id, Settings.ThisUser.Name, ""))
                {
                    ExMessageBox.Show("End of day done" + "\n" + "Press OK to close application");
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.MyStopMessage(ex.Message, "");
            }
            finally
            {
                // Closes the popup on success, failure and exception alike.
                popupWaiting.Close();
            }
        }

        /// <summary>
        /// Shows each progress message and then blocks the calling thread for one second, so ten
        /// messages add about ten seconds.
        /// </summary>
        void ShowEndofDayFeedBackAction(string message)
        {
            if (popupWaiting != null)
            {
                popupWaiting.StatusMessage = message;
                System.Threading.Thread.Sleep(1000); // 1000 milliseconds = 1 second
            }
        }

        private void BtnReports_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            if (!Settings.IsMasterLogged)
            {
                if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "MainReport"))
                {
                    ExMessageBox.Show($"Sorry {Settings.ThisUser.Name}.\nYou are not authorized!!!");
                    return;
                }
            }
            ReportMainWindow w = new ReportMainWindow();
            w.Owner = Global.Windows.shellWindow;
            w.ShowDialog();
        }

        /// TIMER OPERATIONS
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Fires every 30 seconds and only triggers a count refresh.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            UpdateOrderCount();
        }
        /// <summary>
        /// Stops the timer while counting and restarts it at the end. The next refresh therefore
        /// comes a full interval after this one, whether it was started by the timer or by a child
        /// control's callback.
        /// </summary>
        void UpdateOrderCount()
        {
            timer.Stop();
            try
            {
                // Loop through all TabItems in EntityLayoutTab
                foreach (TabItem tabItem in EntityLayoutTab.Items)
                {
                    // Tabs without a layout in Tag, and table-service tabs, keep their header
                    // unchanged.
                    EvvaTra.Domain.Models.Settings.EntityLayout layout = tabItem.Tag as EvvaTra.Domain.Models.Settings.EntityLayout;
                    if (layout != null && layout.EntityLayoutType == EvvaTra.MyEnums.enEntityLayoutType.QuickService)
                    {
                        if (layout.QsEntityId != null)
                        {
                            var QsEntityId = layout.QsEntityId.Value;
                            // Counts tickets for this entity that are not closed. For example, a
                            // layout named Takeaway with 3 open tickets gets the header "Takeaway
                            // (3)", and with 0 it gets "Takeaway " with a trailing space.
                            int OrderCount = db.TicketsList
                            .Count(x => x.EntityId == QsEntityId && x.IsClosed == false);
                            var Unit_lang = Settings.IsLocalLanguage ? layout.AlternateName ?? "" : layout.Name ?? "";
                            tabItem.Header = new HeaderedContentControl
                            {
                                Content = $"{Unit_lang} {(OrderCount > 0 ? $"({OrderCount})" : "")}",
                                Margin = new Thickness(5)
                            };
                        }
                    }
                    if (layout != null && layout.EntityLayoutType == EvvaTra.MyEnums.enEntityLayoutType.Delivery)
                    {
                        if (layout.DeliveryEntityId != null)
                        {
                            var DeliveryEntityId = layout.DeliveryEntityId.Value;
                            // Same count as for quick service, but keyed on the delivery entity
                            // id.
                            int OrderCount = db.TicketsList
                            .Count(x => x.EntityId == DeliveryEntityId && x.IsClosed == false);
                            var Unit_lang = Settings.IsLocalLanguage ? layout.AlternateName ?? "" : layout.Name ?? "";
                            tabItem.Header = new HeaderedContentControl
                            {
                                Content = $"{Unit_lang} {(OrderCount > 0 ? $"({OrderCount})" : "")}",
                                Margin = new Thickness(5)
                            };
                        }
                    }
                }

            }
            catch (Exception)
            {
            }

            // Reached even when the count failed, because the catch above swallows errors, so
            // refreshing continues.
            timer.Start();
        }

        /// <summary>
        /// Does nothing while an auto-submit tick is reporting. Otherwise it keeps the flag set for
        /// as long as the modal window is open, so auto-submit ticks skip until it closes. It uses
        /// the MainReport permission.
        /// </summary>
        void BtnZatcaReport_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.ZatchaReporting)
                return;
            NavDrawerHost.IsRightDrawerOpen = false;
            if (!Settings.IsMasterLogged)
            {
                if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "MainReport"))
                {
                    ExMessageBox.Show($"Sorry {Settings.ThisUser.Name}.\nYou are not authorized!!!");
                    return;
                }
            }
            try
            { 
                Settings.ZatchaReporting = true;
                ZatcaReportingWindow w = new ZatcaReportingWindow();
                w.Owner = Global.Windows.shellWindow;
                w.ShowDialog();
                // The return still passes through finally, which clears the flag once the dialog
                // closes.
                return;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ZATCA reporting window failed");
            }
            finally
            {
                Settings.ZatchaReporting = false;
            }
        }
        #region Licence Banner

        void ShowLicence(Licensing.LicenceStatus s)
        {
            // A null status, severity None or an empty headline hides the banner.
            if (s == null || s.Severity == Licensing.LicenceSeverity.None
                || string.IsNullOrEmpty(s.Headline))
            {
                LicenceBanner.Visibility = Visibility.Collapsed;
                return;
            }
            // Danger gets the danger brush and octagon icon; every other severity gets the warning
            // look.
            bool grave = s.Severity == Licensing.LicenceSeverity.Danger;
            LicenceBanner.Background = (System.Windows.Media.Brush)FindResource(
                grave ? "CalmeVia.Brush.Danger" : "CalmeVia.Brush.Warning");
            LicenceBannerIcon.Kind = grave
                ? MaterialDesignThemes.Wpf.PackIconKind.AlertOctagon
                : MaterialDesignThemes.Wpf.PackIconKind.AlertOutline;
            // When orders are blocked, the headline is extended with a note saying so.
            LicenceBannerText.Text = s.CanTakeOrders
                ? s.Headline
                : $"{s.Headline} · new orders cannot be taken";
            LicenceBanner.Visibility = Visibility.Visible;
        }

        private void LicenceBanner_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Licensing.ActivationWindow.Open(Global.Windows.shellWindow);
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            AboutWindow.Open(Global.Windows.shellWindow);
        }

        #endregion

       

        private void BtnEmpOption_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            EmployeeOptionWindow w = new EmployeeOptionWindow(_viewModel);
            w.Owner = Global.Windows.shellWindow;
            w.ShowDialog();
        }

        private void BtnCustomers_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            // Prefers the owner of the window hosting this control, then that window, then the
            // shell window.
            var owner = Window.GetWindow(this)?.Owner ?? Window.GetWindow(this) ?? Global.Windows.shellWindow;
            SetupWindow.OpenIfAuthorized(owner, "Customers");
        }

        private void BtnMenuItems_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            var owner = Window.GetWindow(this)?.Owner ?? Window.GetWindow(this) ?? Global.Windows.shellWindow;
            SetupWindow.OpenIfAuthorized(owner, "Menu Items");
        }

        private void BtnSetup_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            var owner = Window.GetWindow(this)?.Owner ?? Window.GetWindow(this) ?? Global.Windows.shellWindow;
            SetupWindow.OpenIfAuthorized(owner);
        }

        private void BtnEligibleGroup_Click(object sender, RoutedEventArgs e)
        {
            NavDrawerHost.IsRightDrawerOpen = false;
            var owner = Window.GetWindow(this)?.Owner ?? Window.GetWindow(this) ?? Global.Windows.shellWindow;
            SetupWindow.OpenIfAuthorized(owner, "Eligible Groups");
        }

        private void BtnReceiptPrinterSetup_Click(object sender, RoutedEventArgs e)
        {
            // Opens the printer setup directly, without a role check.
            MyReceiptPrinterSetup w = new MyReceiptPrinterSetup();
            w.Owner = Global.Windows.shellWindow;
            w.ShowDialog();
        }

        public void TriggerItemSearch() {
            // Ctrl+F reaches the shell only while no dialog is open, so the order screen it means is
            // the one of the selected quick-service tab; it opens its own item search.
            var orderScreen = (EntityLayoutTab.SelectedContent as QuickServiceLayoutControl)?.TabControlQuickServiceTickets.SelectedContent as OrderTakingControl;
            // Nothing happens unless the selected tab is quick-service and its selected ticket tab
            // is an OrderTakingControl.
            if (orderScreen != null) PosCommands.OpenSearch.Execute(null, orderScreen);
        }
    }
}
