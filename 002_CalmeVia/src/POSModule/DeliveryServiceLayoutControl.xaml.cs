/*
 * Shows the open tickets of one delivery entity for the current business-date window in a grid,
 * and lets staff create, open, assign, cancel, deliver, ready and finalize them. GetTickets builds
 * the list from one long-lived data context. Each action writes through that context and then
 * replaces ticketList, which raises PropertyChanged so the grid rebinds. A DispatcherTimer started
 * in the constructor ticks every eight seconds: it refreshes each row's elapsed time, moves
 * long-waiting New orders to ReadyToPickup and, for non-Cashier sources, merges fresh rows through
 * UpdateDatGrid. Ready and Finalized changes run raw SQL in a transaction that also flags the
 * linked API order row.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using OrderSource = EvvaTra.Domain.Models.Settings.OrderSource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using CustomerPickerWindow = CalmeVia.CustomerModule.CustomerPickerWindow;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for DeliveryServiceLayoutControl.xaml
    /// </summary>
    public partial class DeliveryServiceLayoutControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Layout passed to the constructor; its Name becomes Title and its DeliveryEntityId picks
        /// _DeliveryEntity.
        /// </summary>
        private EvvaTra.Domain.Models.Settings.EntityLayout _entityLayout;
        /// <summary>
        /// Entity whose tickets this grid lists; GetTickets filters on its Id, and new orders are
        /// opened against it.
        /// </summary>
        private EvvaTra.Domain.Models.Settings.Entity _DeliveryEntity;
        /// <summary>
        /// Order source picked in the constructor; when it is Cashier-typed the tick never reloads
        /// from the database.
        /// </summary>
        private EvvaTra.Domain.Models.Settings.OrderSource DefaultorderSource;
        /// <summary>
        /// Callback run after the list changes through new, open or merge actions; the owner
        /// supplies it and it may be null, which only UpdateDatGrid guards against.
        /// </summary>
        public Action _LayoutWindowOnCloseReportingEndPoint;
        /// <summary>
        /// True only while GetTickets runs; UpdateDatGrid and the Refresh button skip their reload
        /// while it is set.
        /// </summary>
        private bool IsReloadingInProgress = false;
        private DispatcherTimer RefreshDataTimer;
        /// <summary>
        /// One context serves the control's whole lifetime, so tracked entities can hold older
        /// values; several handlers call Entry(...).Reload() or AsNoTracking for that reason.
        /// </summary>
        private readonly EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();
        /// <summary>
        /// Row chosen in the grid; the button handlers read it and do nothing, or show an error,
        /// when it is null.
        /// </summary>
        public TicketGrid SelectedTicket { get; set; }
        /// <summary>
        /// Timer interval in seconds, read once when the timer is built.
        /// </summary>
        private int RefreshDataIntreval = 8;
        /// <summary>
        /// Minutes a New order may wait before the tick moves it to ReadyToPickup.
        /// </summary>
        private int DURATION_MIN_TO_AUTO_READY = 14;
        /// <summary>
        /// Resolves the delivery entity and default order source, then starts the refresh timer; if
        /// no order source is found it shows a message and shuts the application down before the
        /// timer exists.
        /// </summary>
        public DeliveryServiceLayoutControl(EvvaTra.Domain.Models.Settings.EntityLayout entityLayout, Action LayoutWindowOnCloseReportingEndPoint)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties such as
            // ticketList and Title.
            this.DataContext = this;
            _entityLayout = entityLayout;
            _LayoutWindowOnCloseReportingEndPoint = LayoutWindowOnCloseReportingEndPoint;
            Title = _entityLayout.Name;
            // A layout is tied to one delivery entity. That entity sets the default order source,
            // and when it has none the first Cashier order source is used.
            if (_entityLayout.DeliveryEntityId.HasValue)
            {
                _DeliveryEntity = db.EntityList.FirstOrDefault(x =>
                    x.Id == _entityLayout.DeliveryEntityId);
            }

            if (_DeliveryEntity?.OrderSourceId != null)
            {
                // The entity's own order source wins; the Cashier fallback below is used only when
                // the entity is missing or has no OrderSourceId.
                DefaultorderSource = db.OrderSourcesList.FirstOrDefault(x => x.Id == _DeliveryEntity.OrderSourceId);
            }
            else
            {
                DefaultorderSource =
                    db.OrderSourcesList.FirstOrDefault(x => x.Type == enOrderSourceType.Cashier);
            }
            if (DefaultorderSource == null)
            {
                MyMessageBox.MyStopMessage("Invalid Order Source!\nConfigure order source for the entity " +
                                           _DeliveryEntity?.Name);
                // The early return leaves RefreshDataTimer null, which is why other methods reach
                // it through ?. calls.
                App.Current.Shutdown();
                return;
            }
            // Example: with the interval of 8, the tick runs about every 8 seconds while the
            // dispatcher is idle.
            RefreshDataTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(RefreshDataIntreval)
            };
            RefreshDataTimer.Tick += RefreshDataTimer_Tick;
            RefreshDataTimer.Start();
        }
        /// <summary>
        /// Each tick updates every row's elapsed-time text and moves orders that have waited at
        /// least DURATION_MIN_TO_AUTO_READY minutes in New to ReadyToPickup. The timer is
        /// stopped for the whole tick so that a slow pass cannot overlap the next one.
        /// </summary>
        private void RefreshDataTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Reading ticketList here may trigger the lazy load in its getter on the first
                // tick if nothing has read it yet.
                RefreshDataTimer?.Stop();
                foreach (var item in ticketList)
                {
                    // DurationString has no stored value, so raising this event makes the bound
                    // cell read the elapsed time again.
                    item.OnPropertyChanged("DurationString");
                    // Example: a New order placed 14.5 minutes ago has DurationMinute 14.5, which
                    // is at least 14, so it is moved to ReadyToPickup; one placed 13.9 minutes ago
                    // waits for a later tick.
                    if (item.DurationMinute >= DURATION_MIN_TO_AUTO_READY &&
                        item.TicketDeliveryState == enTicketDeliveryState.New)
                    {
                        // SetTicketStatus_Ready replaces ticketList with a new collection; foreach
                        // keeps walking the collection it started with, so the loop is not broken
                        // by the reassignment.
                        SetTicketStatus_Ready(item);
                    }
                }
                // The grid is reloaded from the database only when the default order source is not
                // the Cashier type. For Cashier-only screens, new rows arrive through the button actions
                // that reassign ticketList.
                if (DefaultorderSource.Type != enOrderSourceType.Cashier)
                {
                    UpdateDatGrid();
                }

                return;
            }
            catch (Exception er)
            {
                return;
            }
            finally
            {
                // Runs on success and on any caught exception, so the timer keeps ticking after a
                // failed pass.
                RefreshDataTimer?.Start();
            }
        }

        /// <summary>
        /// Merges a fresh database read into the current list instead of replacing it, so the grid
        /// keeps its rows while new ones appear at the top. Rows that no longer come back stay
        /// until ticketList is reassigned elsewhere.
        /// </summary>
        private void UpdateDatGrid()
        {
            // GetTickets sets this flag, so a merge requested while a load is already running is
            // skipped rather than queued.
            if (!IsReloadingInProgress)
            {
                try
                {

                    var newTickets = GetTickets();
                    RefreshDataTimer?.Stop();
                    // New rows are those whose Id is not yet in the list; matching is by Id only.
                    var insertedTkts = newTickets.Where(t2 => !ticketList.Any(t1 => t1.Id == t2.Id)).ToList();
                    if (insertedTkts != null)
                    {
                        foreach (var item in insertedTkts)
                        {
                            // Example: a fetched ticket with EntityId 0 is reported in a message
                            // and not added; one with EntityId 5 goes to index 0 and a beep plays.
                            if (item.EntityId < 1)
                            {
                                MyMessageBox.MyStopMessage(
                                    "Could not add new ticket to " + _entityLayout.Name +
                                    ".\nReason: Ticket not attached to any entity!!!");
                            }
                            else
                            {
                                // Inserting at index 0 keeps the newest first, matching the
                                // descending Id order of GetTickets.
                                ticketList.Insert(0, item);
                                SystemSounds.Beep.Play();
                            }
                        }

                        // Existing rows keep their object identity; only the delivery state is
                        // copied from the fresh read and announced so the row's bindings update.
                        foreach (var tkt in newTickets)
                        {
                            var x = ticketList.FirstOrDefault(t => t.Id == tkt.Id);
                            if (x != null)
                            {
                                x.TicketDeliveryState = tkt.TicketDeliveryState;
                                x.OnPropertyChanged("TicketDeliveryState");
                            }
                        }

                        _LayoutWindowOnCloseReportingEndPoint?.Invoke();
                    }

                    return;
                }
                catch (Exception e)
                {
                    return;
                }
                finally
                {
                    RefreshDataTimer?.Start();
                }

            }
        }
        /// <summary>
        /// Backing field; null until the first read of ticketList, whose getter then loads it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TicketGrid> _ticketList;
        public System.Collections.ObjectModel.ObservableCollection<TicketGrid> ticketList
        {
            // Lazy load: the first reader pays for GetTickets, and later reads return the same
            // collection until the setter replaces it.
            get { return _ticketList ?? (_ticketList = GetTickets()); }
            set
            {
                // Replacing the whole collection, rather than editing it, is how most actions
                // refresh the grid; the change event makes the binding pick up the new instance.
                _ticketList = value;
                OnPropertyChanged("ticketList");
            }
        }

        /// <summary>
        /// Loads the open tickets of the delivery entity whose DOB lies in the window that
        /// DobWindow derives from the latest unclosed business date, newest Id first, as detached
        /// TicketGrid rows. On any exception it logs and returns an empty collection, so callers
        /// always get a non-null list.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TicketGrid> GetTickets()
        {
            List<TicketGrid> ticketsSrc = new List<TicketGrid>();
            try
            {
                RefreshDataTimer?.Stop();
                IsReloadingInProgress = true;
                // Max over an empty sequence of non-nullable dates throws; the catch below then
                // turns that into an empty list.
                var maxBusinessDate = db.BusinessDatesList.Where(x => x.IsClosed == false)
                   .Max(x => x.DOB);
                var dobFrom = DobWindow.From(maxBusinessDate);
                var dobTo = DobWindow.To(maxBusinessDate);
                // AsNoTracking keeps these reads out of the context's change tracking, so the rows
                // do not share state with entities the handlers later load and save.
                var tickets = db.TicketsList.Where(x =>
                        x.DOB >= dobFrom &&
                        x.DOB <= dobTo &&
                        x.EntityId == _DeliveryEntity.Id &&
                        x.IsClosed == false).OrderByDescending(x => x.Id)
                    .AsNoTracking()
                    .ToList();

                if (tickets != null)
                {
                    foreach (Ticket ticket in tickets)
                    {
                        // Untracked tickets do not get their Client filled in by the context, so
                        // it is fetched here when a ClientId is set.
                        if (ticket.ClientId > 0 && ticket.Client == null)
                        {
                            ticket.Client = db.ClientsList.AsNoTracking().FirstOrDefault(x => x.Id == ticket.ClientId);
                        }
                        // When a channel display id exists, it replaces the ticket number shown in
                        // the grid.
                        if (!string.IsNullOrEmpty(ticket.channelOrderDisplayId))
                        {
                            ticket.TicketFullNumber = ticket.channelOrderDisplayId;
                        }

                        // Each row is a fresh TicketGrid with the fields copied across, so it can
                        // raise its own change events.
                        ticketsSrc.Add(new TicketGrid
                        {
                            Id = ticket.Id,
                            DOB = ticket.DOB,
                            EntityId = ticket.EntityId,
                            RevenueCenterId = ticket.RevenueCenterId,
                            BranchId = ticket.BranchId,
                            ClientId = ticket.ClientId,
                            CurrentTerminalId = ticket.CurrentTerminalId,
                            DriverId = ticket.DriverId,
                            IsPrinted = ticket.IsPrinted,
                            Note = ticket.Note,
                            TerminalId = ticket.TerminalId,
                            TransactionDate = ticket.TransactionDate,
                            TicketFullNumber = ticket.TicketFullNumber,
                            Client = ticket.Client,
                            TotalWithTax = ticket.TotalWithTax,
                            TicketDeliveryState = ticket.TicketDeliveryState,
                            Driver = ticket.Driver,
                            IsClosed = ticket.IsClosed,
                            TotalAmount = ticket.TotalAmount,
                            TotalDiscount = ticket.TotalDiscount,
                            TotalAfterDiscount = ticket.TotalAfterDiscount,
                            TotalTax = ticket.TotalTax,
                            TotalWithoutTax = ticket.TotalWithoutTax,
                            TicketStates = ticket.TicketStates,
                            TicketNumberDOB = ticket.TicketNumberDOB,
                            TicketNumber = ticket.TicketNumber,
                            channelOrderDisplayId = ticket.channelOrderDisplayId,
                            ChannelOrderId = ticket.ChannelOrderId,
                            OrderSourceName = ticket.OrderSourceName
                        });

                    }

                }

                return new ObservableCollection<TicketGrid>(ticketsSrc);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
                return new ObservableCollection<TicketGrid>();
            }
            finally
            {
                // Cleared in finally so an exception cannot leave reloads blocked for good.
                IsReloadingInProgress = false;
                RefreshDataTimer?.Start();
            }
        }

        private string _Title;
        /// <summary>
        /// Only the setter is public; the XAML binding still reads the value through the getter.
        /// </summary>
        public string Title
        {
            private get { return _Title; }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Opens a customer picker as a modal dialog; the chosen customer is passed to
        /// OpenNewTicketWithSelectedClient.
        /// </summary>
        private void BtnNewClick(object sender, RoutedEventArgs e)
        {
            new CustomerPickerWindow(OpenNewTicketWithSelectedClient, true)
            {
                Owner = Global.Windows.shellWindow
            }.ShowDialog();
        }
        /// <summary>
        /// Opens the order window for a new ticket on the delivery entity with the picked customer,
        /// then reloads the list and runs the owner's callback. A null customer, such as a
        /// cancelled pick, does nothing.
        /// </summary>
        private void OpenNewTicketWithSelectedClient(EvvaTra.Domain.Models.Clients.Client SelectedCustomer)
        {
            try
            {
                RefreshDataTimer?.Stop();
                if (SelectedCustomer != null)
                {
                    // ShowDialog blocks until the order window closes, so the reload below sees
                    // what it saved.
                    new OrderTakingWindowNew(_DeliveryEntity, 0, null, SelectedCustomer)
                    {
                        Owner = Global.Windows.shellWindow
                    }.ShowDialog();

                    ticketList = GetTickets();
                    _LayoutWindowOnCloseReportingEndPoint.Invoke();
                }
                return;
            }
            catch (Exception er)
            {
                throw;
            }
            finally
            {
                RefreshDataTimer?.Start();
            }
        }
        /// <summary>
        /// Manual reload; ignored while a load is running, and unlike the tick it reloads for
        /// Cashier sources as well.
        /// </summary>
        private void BtnRefreshClick(object sender, RoutedEventArgs e)
        {
            if (IsReloadingInProgress)
            {
                return;
            }

            ticketList = GetTickets();

        }
        /// <summary>
        /// Opens the selected ticket for editing, then finalizes it when the window left it closed
        /// but not yet Finalized or Canceled.
        /// </summary>
        private void BtnOpenTicketClick(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshDataTimer?.Stop();
                if (SelectedTicket == null)
                {
                    return;
                }

                // This read is tracked by the shared context and is passed to the order window.
                var selTicket = db.TicketsList.FirstOrDefault(x => x.Id == SelectedTicket.Id);
                if (selTicket != null)
                {
                    new OrderTakingWindowNew(selTicket)
                    {
                        Owner = Global.Windows.shellWindow
                    }.ShowDialog();
                    //Check if ticket is charged,open and finalize
                    var updatedTicket = db.TicketsList.AsNoTracking().FirstOrDefault(x => x.Id == selTicket.Id);

                    // Example: a ticket paid and closed in the window with state AssignedToDriver
                    // becomes Finalized; a closed ticket already Canceled is left alone.
                    if (updatedTicket != null && updatedTicket.IsClosed &&
                        updatedTicket.TicketDeliveryState != enTicketDeliveryState.Finalized &&
                        updatedTicket.TicketDeliveryState != enTicketDeliveryState.Canceled)
                    {
                        SetTicketStatus_Finalized(updatedTicket);

                    }
                }

                ticketList = GetTickets();
                _LayoutWindowOnCloseReportingEndPoint.Invoke();
                return;
            }
            catch (Exception er)
            {
                throw;
            }
            finally
            {
                RefreshDataTimer?.Start();
            }
        }

        /// <summary>
        /// Opens the driver picker for the selected row; OnSelectDriver receives the choice.
        /// </summary>
        private void BtnSelectDriverClick(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket != null)
            {
                new SelectDriverWindow(SelectedTicket, OnSelectDriver)
                {
                    Owner = Global.Windows.shellWindow
                }.ShowDialog();
            }
        }
        /// <summary>
        /// Assigns a driver after checks: the order must have a customer, and its current stored
        /// state must be neither Delivered nor Canceled. The user then confirms before anything is
        /// saved.
        /// </summary>
        private void OnSelectDriver(EvvaTra.Domain.Models.Employees.Employee SelectedDriver)
        {
            if (SelectedTicket != null && SelectedDriver != null)
            {
                // Example: ClientId null or 0 stops here with a message, before the database is
                // read.
                if (!SelectedTicket.ClientId.HasValue || SelectedTicket.ClientId < 1)
                {
                    MyMessageBox.MyStopMessage("Order not linked to customer!");
                    return;
                }

                var tkt = db.TicketsList.FirstOrDefault(x => x.Id == SelectedTicket.Id);
                if (tkt != null)
                {
                    // Reload discards any stale copy the shared context holds, so the state checks
                    // below see the stored value.
                    db.Entry(tkt).Reload();
                }
                if (tkt.TicketDeliveryState == enTicketDeliveryState.Delivered)
                {
                    MyMessageBox.MyStopMessage("Order is already delivered!");
                    return;
                }
                else if (tkt.TicketDeliveryState == enTicketDeliveryState.Canceled)
                {
                    MyMessageBox.MyStopMessage("Order is canceled!");
                    return;
                }

                if (MyMessageBox.MyQuestion("Assign driver '" + SelectedDriver.Name + "' to ticket " +
                                            SelectedTicket.TicketFullNumber + "?\n" +
                                            (SelectedTicket.Client == null
                                                ? ""
                                                : " Customer: " + SelectedTicket.Client.Name)) == System.Windows.Forms.DialogResult.Yes)
                {
                    tkt.DriverId = SelectedDriver.Id;
                    // Assigning a driver also moves the order to AssignedToDriver, whatever state it had
                    // before.
                    tkt.TicketDeliveryState = enTicketDeliveryState.AssignedToDriver;
                    db.SaveChanges();
                    // The grid row is updated as well, though the reload just below replaces it
                    // with a fresh one.
                    SelectedTicket.Driver = SelectedDriver;
                    SelectedTicket.DriverId = SelectedDriver.Id;
                    ticketList = GetTickets();
                }
            }
        }
        /// <summary>
        /// Marks the selected order Canceled after confirmation, whatever its current state, and
        /// reloads the list.
        /// </summary>
        private void BtnCancelOrderClick(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket != null)
            {
                var tkt = db.TicketsList.FirstOrDefault(x => x.Id == SelectedTicket.Id);
                if (tkt != null)
                {                    
                    // Fresh values are loaded before the change so SaveChanges does not write back
                    // stale fields.
                    db.Entry(tkt).Reload();
                    if (MyMessageBox.MyQuestion("Cancel Order " +
                                                SelectedTicket.TicketFullNumber + "?\n" +
                                                (SelectedTicket.Client == null
                                                    ? ""
                                                    : " Customer: " + SelectedTicket.Client.Name)) == System.Windows.Forms.DialogResult.Yes)
                    {
                        tkt.TicketDeliveryState = enTicketDeliveryState.Canceled;
                        db.SaveChanges();
                        ticketList = GetTickets();
                    }
                }
            }
            else
            {
                MyMessageBox.MyErrorMessage("Failed!\nTry again...");
            }

        }
        /// <summary>
        /// Marks the selected order Delivered after confirmation, whatever its current state, and
        /// reloads the list.
        /// </summary>
        private void BtnOrderDeliveredClick(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket != null)
            {
                var tkt = db.TicketsList.FirstOrDefault(x => x.Id == SelectedTicket.Id);
                if (tkt != null)
                {
                    db.Entry(tkt).Reload();
                    if (MyMessageBox.MyQuestion("Delivered Order " +
                                                SelectedTicket.TicketFullNumber + "?\n" +
                                                (SelectedTicket.Client == null
                                                    ? ""
                                                    : " Customer: " + SelectedTicket.Client.Name)) == System.Windows.Forms.DialogResult.Yes)
                    {
                        tkt.TicketDeliveryState = enTicketDeliveryState.Delivered;
                        db.SaveChanges();
                        ticketList = GetTickets();
                    }
                }
            }
            else
            {
                MyMessageBox.MyErrorMessage("Failed!\nTry again...");
            }
        }

        /// <summary>
        /// Sets the ticket to ReadyToPickup with raw SQL and, for API orders of the agent checked
        /// below, sets the external status to PickupReady and flags it as pending. Called both by
        /// the button and by the timer tick without confirmation.
        /// </summary>
        private void SetTicketStatus_Ready(Ticket ticket)
        {
            try
            {
                if (ticket == null)
                {
                    return;
                }

                // The ticket state and the matching API order row are changed in one transaction.
                // The external status flag is then committed only together with the ReadyToPickup state.
                using (var transaction = db.Database.BeginTransaction())
                {
                    try
                    {
                        string query = "";
                        #region Update ticket

                            query = "UPDATE TblTickets " +
                                    "SET TicketDeliveryState={0} " +
                                    "WHERE Id={1}";
                            // ExecuteSqlCommand turns the {0} and {1} placeholders into SQL
                            // parameters, so the values are not spliced into the text.
                            db.Database.ExecuteSqlCommand(query, (int)enTicketDeliveryState.ReadyToPickup, ticket.Id);
                        
                        #endregion
                        #region update apiorder

                        // This read runs on the context's connection inside the open transaction.
                        ApiOrder apiOrder =
                            db.ApiOrdersList.FirstOrDefault(x => x.TicketId == ticket.Id);
                        if (apiOrder != null && apiOrder.onlineOrderAgent == OnlineOrderAgent.Deliverect)
                        {
                            query = "UPDATE TblApiOrders " +
                                    "SET deliverectOrderStatus={0},IsPendingToUpdateStatus=1 " +
                                    "WHERE TicketId={1}";
                            // IsPendingToUpdateStatus=1 marks the row so that code elsewhere can
                            // send the new status out.
                            db.Database.ExecuteSqlCommand(query, (int)DeliverectOrderStatus.PickupReady, ticket.Id);
                        }

                        #endregion

                        transaction.Commit();
                    }
                    catch (Exception er)
                    {
                        // On failure both updates are undone together, so ticket and API order
                        // never disagree on this change.
                        MyMessageBox.MyErrorMessage(er.Message);
                        transaction.Rollback();
                    }
                }

                // Reloads whether the transaction committed or rolled back, so the grid shows the
                // stored state.
                ticketList = GetTickets();
            }
            catch (Exception er)
            {
                CalmeVia.Common.Logger.Error(er, "SetTicketStatus_Ready failed");
            }
        }

        /// <summary>
        /// Same pattern as SetTicketStatus_Ready with Finalized as both the ticket state and the
        /// external status; used after a ticket is closed in the order window and by the Finalize
        /// button.
        /// </summary>
        private void SetTicketStatus_Finalized(Ticket ticket)
        {
            try
            {
                if (ticket == null)
                {
                    return;
                }

                using (var transaction = db.Database.BeginTransaction())
                {
                    try
                    {
                        string query = "";
                        #region Update ticket
                        query = "UPDATE TblTickets " +
                                "SET TicketDeliveryState={0} " +
                                "WHERE Id={1}";
                        db.Database.ExecuteSqlCommand(query, (int)enTicketDeliveryState.Finalized, ticket.Id);
                        #endregion

                        #region update apiorder

                        ApiOrder apiOrder =
                            db.ApiOrdersList.AsNoTracking().FirstOrDefault(x => x.TicketId == ticket.Id);
                        if (apiOrder != null && apiOrder.onlineOrderAgent == OnlineOrderAgent.Deliverect)
                        {
                            query = "UPDATE TblApiOrders " +
                                    "SET deliverectOrderStatus={0},IsPendingToUpdateStatus=1 " +
                                    "WHERE TicketId={1}";
                            db.Database.ExecuteSqlCommand(query, (int)DeliverectOrderStatus.Finalized, ticket.Id);
                        }

                        #endregion

                        transaction.Commit();
                    }
                    catch (Exception er)
                    {
                        MyMessageBox.MyErrorMessage(er.Message);
                        transaction.Rollback();
                    }
                }

                ticketList = GetTickets();
            }
            catch (Exception er)
            {
                CalmeVia.Common.Logger.Error(er, "SetTicketStatus_Finalized failed");
            }
        }

        /// <summary>
        /// Finalizes the selected order after confirmation; SetTicketStatus_Finalized already
        /// reloads, and the list is read again after it.
        /// </summary>
        private void BtnOrderFinalizedClick(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket != null)
            {
                var tkt = db.TicketsList.FirstOrDefault(x => x.Id == SelectedTicket.Id);
                if (tkt != null)
                {
                    if (MyMessageBox.MyQuestion("Is the Order Finalized?\n " +
                                                "Order " +
                                                SelectedTicket.TicketFullNumber + "?\n" +
                                                (SelectedTicket.Client == null
                                                    ? ""
                                                    : " Customer: " + SelectedTicket.Client.Name)) == System.Windows.Forms.DialogResult.Yes)
                    {
                        SetTicketStatus_Finalized(tkt);
                        ticketList = GetTickets();
                    }
                }
            }
            else
            {
                MyMessageBox.MyErrorMessage("Failed!\nTry again...");
            }
        }
        /// <summary>
        /// Marks the selected order ready after confirmation by the same path the timer uses, with
        /// the same extra reload after it.
        /// </summary>
        private void BtnOrderReadyClick(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket != null)
            {
                var tkt = db.TicketsList.FirstOrDefault(x => x.Id == SelectedTicket.Id);
                if (tkt != null)
                {
                    if (MyMessageBox.MyQuestion("Is the Order Ready to Deliver?\n " +
                                                "Order " +
                                                SelectedTicket.TicketFullNumber + "?\n" +
                                                (SelectedTicket.Client == null
                                                    ? ""
                                                    : " Customer: " + SelectedTicket.Client.Name)) == System.Windows.Forms.DialogResult.Yes)
                    {
                        SetTicketStatus_Ready(tkt);
                        ticketList = GetTickets();
                    }
                }
            }
            else
            {
                MyMessageBox.MyErrorMessage("Failed!\nTry again...");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for ticketList and Title so the bound views refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Walks up the visual tree from the pressed element to its DataGridRow and selects that
        /// row's item, so a press anywhere in a row, even on a control inside a cell, makes it the
        /// selected item.
        /// </summary>
        private void DataGrid_Tickets_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dep = (DependencyObject)e.OriginalSource;

            // iteratively traverse the visual tree
            while (dep != null && !(dep is DataGridRow))
                dep = VisualTreeHelper.GetParent(dep);

            var row = dep as DataGridRow;
            if (row != null)
            {
                (sender as DataGrid).SelectedItem = row.DataContext;
            }
        }
    }

    /// <summary>
    /// Grid row type: a Ticket that can raise change events, plus elapsed-time values computed on
    /// each read from TransactionDate and the current clock.
    /// </summary>
    public class TicketGrid : Ticket, INotifyPropertyChanged
    {
        public TimeSpan Duration
        {
            get
            {
                // Not cached, so every read moves forward; the timer's change event makes the view
                // read it again.
                return DateTime.Now - base.TransactionDate;
            }
        }
        public string DurationString
        {
            // Example: 1 hour 5 minutes 3 seconds gives "01:05:03"; hh shows only the hours part
            // (0 to 23), so whole days are dropped.
            get { return Duration.ToString(@"hh\:mm\:ss"); }
        }

        public double DurationMinute
        {
            // Fractional minutes, compared by the tick against the 14-minute threshold.
            get { return Duration.TotalMinutes; }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
