/*
 * Shows one floor's tables as positioned tiles on a canvas and keeps their occupancy current. A
 * DispatcherTimer periodically runs a background refresh that queries open tickets for each tile
 * and posts the new ticket list and table state back to the UI thread, then recounts the legend.
 * Clicking a tile checks the table lock and then either opens the single open ticket (or none) in
 * the order window or, with several open tickets, shows a selection window. While an order window
 * is open the refresh is paused, and it resumes when the window closes.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TableServiceLayoutControl.xaml
    /// </summary>
    public partial class TableServiceLayoutControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }

        public Brush FloorBrush { get; private set; }
        public string AvailableText { get; private set; }
        public string OccupiedText { get; private set; }
        public string PrintedText { get; private set; }
        /// <summary>
        /// The floor this control was built from; it fills in the layout id and layout of tables
        /// that store none.
        /// </summary>
        private EntityLayout _entityLayout;

        private string _Title;
        /// <summary>
        /// Bound through DataContext; the setter raises PropertyChanged so the header follows
        /// changes.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public TableServiceLayoutControl(EntityLayout entityLayout)
        {
            InitializeComponent();
            // The control is its own binding source for Title, FloorBrush and the legend texts.
            DataContext = this;
            _entityLayout = entityLayout;
            Title = entityLayout.Name;
            FloorBrush = FloorStyle.Floor;
            // Field initializers have already run at this point, so the db context and the
            // 5-second interval exist before tiles are built.
            AddTablesToLayout(entityLayout);
            UpdateLegend();

            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(TableResetInterval);
            // Runs one refresh right away so tiles show real states without waiting for the first
            // tick.
            ExecuteTimerTask();
            dispatcherTimer.Start();

            Loaded += (s, e) =>
            {
                // After an Unloaded the timer is stopped and db is disposed, so a later Loaded
                // needs a fresh context before the timer restarts.
                if (!dispatcherTimer.IsEnabled)
                {
                    db = new();
                    dispatcherTimer.Start();
                }
            };
            Unloaded += (s, e) =>
            {
                dispatcherTimer.Stop();
                // db is the context used for tile building and for the locked-terminal lookup; it
                // is recreated on the next Loaded.
                db.Dispose();
            };
        }

        private DispatcherTimer dispatcherTimer = new();
        private DataContext db = new();
        private ActionTickets actionTickets = new ActionTickets();
        /// <summary>
        /// Refresh period in seconds; each failed refresh adds 10, so 5 becomes 15, then 25.
        /// </summary>
        private int TableResetInterval = 5;
        /// <summary>
        /// A single-slot gate that lets at most one refresh run at a time on this control.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            ExecuteTimerTask();
        }

        private async void ExecuteTimerTask()
        {
            if (Settings.PauseAllTimers)
                return;

            if (Settings.ExecutingTimer)
                return;

            // Wait(0) does not block: if a refresh still holds the slot, this tick is skipped
            // instead of queued.
            if (!semaphore.Wait(0))
                return;

            try
            {
                Global.Settings.ExecutingTimer = true;
                // The refresh runs on a pool thread; an exception thrown there surfaces at this
                // await and reaches the catch below.
                await Task.Run(() => ResetTablesDetails());
            }
            catch (Exception)
            {
                // Backs off by lengthening the timer period instead of stopping it.
                TableResetInterval += 10;
                dispatcherTimer.Interval = TimeSpan.FromSeconds(TableResetInterval);
            }
            finally
            {
                // Cleared in finally so one failed refresh does not block all later ones.
                Global.Settings.ExecutingTimer = false;
                semaphore.Release();
            }
        }

        private void ResetTablesDetails()
        {
            // Uses its own context because this runs off the UI thread, separate from the db field
            // used by UI handlers.
            using (var db = new DataContext())
            {
                List<int> tableIds = new();
                // Invoke is synchronous, so tableIds is filled from the canvas before the loop
                // reads it.
                this.Dispatcher.Invoke(() =>
                {
                    tableIds = TablesCanvas.Children.OfType<DineInTableControl>().Select(t => t.TableEntity.Id).ToList();
                });

                foreach (var id in tableIds)
                {
                    var attachedTickets = db.TicketsList.Include("Payments").Where(x => !x.IsClosed && x.EntityId == id).ToList();
                    Entity dTbl = db.EntityList
                         .AsNoTracking()
                         .FirstOrDefault(x => x.Id == id);

                    if (dTbl != null)
                    {
                        // A table counts as Occupied when it has at least one ticket that is not
                        // closed, otherwise Available.
                        dTbl.EntityState = attachedTickets.Any() ? enEntityState.Occupied : enEntityState.Available;
                        // Tile properties are set on the UI thread; the lookup by id is repeated
                        // there because the tile list may have changed since the ids were read.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var tableControl = TablesCanvas.Children.OfType<DineInTableControl>().FirstOrDefault(t => t.TableEntity.Id == id);
                            if (tableControl != null)
                            {
                                tableControl.AttachedTickets = attachedTickets;
                                tableControl.TableEntity = dTbl;
                            }
                        }));
                    }
                }
                // Background priority is below the Normal priority of the tile updates queued
                // above, so the legend counts tiles after they have been updated.
                this.Dispatcher.BeginInvoke(new Action(UpdateLegend), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Counts tiles by their State; for example tiles in Available, Occupied, Occupied give
        /// "Available 1", "Occupied 2" and "Bill printed 0".
        /// </summary>
        private void UpdateLegend()
        {
            var states = TablesCanvas.Children.OfType<DineInTableControl>().Select(x => x.State).ToList();
            AvailableText = "Available " + states.Count(x => x == TableTileState.Available);
            OccupiedText = "Occupied " + states.Count(x => x == TableTileState.Occupied);
            PrintedText = "Bill printed " + states.Count(x => x == TableTileState.BillPrinted);
            // The legend properties have plain setters, so the change notifications are raised
            // here explicitly.
            OnPropertyChanged(nameof(AvailableText));
            OnPropertyChanged(nameof(OccupiedText));
            OnPropertyChanged(nameof(PrintedText));
        }

        private void AddTablesToLayout(EntityLayout Layout)
        {
            foreach (var table in Layout.EntityLayoutDetails)
            {
                // Each layout detail holds the table id plus its size and canvas position; the
                // table itself is read from the db field.
                var entity = db.EntityList.Where(x => x.Id == table.EntityId).SingleOrDefault();
                // Gives the tile's entity this floor's layout id.
                entity.EntityLayoutId = Layout.Id;
                var tableControl = new DineInTableControl(entity) { Width = table.Width, Height = table.Height };
                TablesCanvas.Children.Add(tableControl);

                Canvas.SetLeft(tableControl, table.TableX);
                Canvas.SetTop(tableControl, table.TableY);

                tableControl.MouseUp += DineInTableControl_MouseUp;
            }
        }

        private void DineInTableControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked table as the tile holds it, which the timer refresh keeps replacing.
                var TblEntity = (sender as DineInTableControl).TableEntity;
                if (TblEntity != null)
                {
                    // A table in the Locked sub-state opens only on the terminal that
                    // holds it, or when no terminal id is recorded (null or 0), unless the
                    // AllowAccessLockedTicketInWriteMode setting allows access.
                    if (TblEntity.EntitySubState == enEntitySubState.Locked && !Settings.AllowAccessLockedTicketInWriteMode)
                    {
                        var locked_terminal_id = TblEntity.OpenedTermId;
                        if (locked_terminal_id == null || locked_terminal_id == 0 || locked_terminal_id == Settings.ThisTerminal.Id)
                            OpenDineInTable(TblEntity);
                        else
                        {
                            // Looked up only to name the holding terminal in the message.
                            var t = this.db.TerminalsList.FirstOrDefault(x => x.Id == locked_terminal_id);
                            ExMessageBox.Show("Table is Locked!\nReason:Table is already opened in " + t.Name + ".\nClose from there and try again...", "Stop", MessageBoxButton.OK, MessageBoxImage.Stop);
                        }
                    }
                    else
                        OpenDineInTable(TblEntity);
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage(ex.Message, "");
            }
        }

        private void OpenDineInTable(Entity DineInTable)
        {
            if (DineInTable == null)
                return;

            // Gives the table this floor's layout id when it has none.
            DineInTable.EntityLayoutId ??= _entityLayout.Id;

            Ticket ticket = null;
            var ticketList = new DataContext().TicketsList.Where(x => !x.IsClosed && x.EntityId == DineInTable.Id);
            // Count() queries the database; the branch below reads the same query again.
            if (ticketList.Count() > 1) //Table has more than one open tickets... show Select Ticket Window
            {
                // The selection window calls back into OpenTicket, CreateNewTickets or
                // MergCheckedTickets depending on the user's choice.
                new TicketSelectWindow(DineInTable, ticketList.ToList(), OpenTicket, CreateNewTickets, MergCheckedTickets)
                {
                    Owner = Global.Windows.shellWindow
                }.ShowDialog();
                return;
            }
            else //Just One ticket for Table -> no Dialog needed....
            {
                // With zero open tickets this is null, so OpenTicket treats it as a new order and
                // asks for a guest count.
                ticket = ticketList.FirstOrDefault();
                OpenTicket(DineInTable, 0, ticket);
            }
        }

        private void OpenTicket(Entity dineInTable, int GuestCount = 0, Ticket ticket = null)
        {
            // Stops refreshes so tiles are not rewritten while the order window is open.
            Settings.PauseAllTimers = true;
            dispatcherTimer.Stop();

            try
            {
                if (ticket == null && GuestCount < 1)
                {
                    // When the guest-count prompt is cancelled, this returns, but the finally
                    // block still resumes the timer.
                    if (!GuestCountWindow.TryAskForTable(dineInTable, out GuestCount))
                        return;
                }
                // open for editng using orderTakingWindow
                Entity? entity;
                using (var db = new DataContext())
                {
                    entity = db.EntityList.Include("EntityLayout").FirstOrDefault(x => x.Id == dineInTable.Id);
                    // Tables store no layout of their own; like the tile, the order screen takes this
                    // floor's layout, which gives it the layout's menu and Change Table / Add Ticket.
                    if (entity != null && entity.EntityLayoutId == null) { entity.EntityLayoutId = _entityLayout.Id; entity.EntityLayout = _entityLayout; }
                    // Marks the table as held by this terminal, which the Locked check in the
                    // click handler reads on other terminals.
                    actionTickets.LockTable(entity, Settings.ThisTerminal.Id);
                }

                OrderTakingWindowNew child = new(entity!, GuestCount, ticket)
                {
                    Owner = Global.Windows.shellWindow
                };
                // ShowDialog blocks until the order window closes, so the unlock below runs only
                // after editing ends.
                child.ShowDialog();

                actionTickets.UnLockTable(entity);
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage(ex.Message, "");
            }
            finally
            {
                Settings.PauseAllTimers = false;
                // Refreshes at once so the tile reflects what was done in the order window, then
                // resumes the periodic timer.
                ExecuteTimerTask();
                dispatcherTimer.Start();
            }
        }

        private void MergCheckedTickets(List<Ticket> checkedTickets)
        {
            // A merge needs at least two checked tickets; fewer shows a stop message and does
            // nothing.
            if (checkedTickets.Count < 2)
            {
                MyMessageBox.MyStopMessage("Select Tickets", "");
                return;
            }

            // A new ActionTickets has its own context, so no ticket cached here since an earlier
            // merge is saved over newer amounts; it also carries the lines' compliments over.
            new ActionTickets().MergCheckedTickets(checkedTickets);
        }

        /// <summary>
        /// Reached from the selection window; GuestCount is not passed on.
        /// </summary>
        private void CreateNewTickets(Entity dineInTable, int GuestCount = 0)
        {
            // Opens the order window with no ticket and zero guests, so the guest-count prompt is
            // shown first.
            OpenTicket(dineInTable);
        }
    }
}
