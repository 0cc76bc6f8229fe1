/*
 * Runs the order-taking screen for one ticket. It finds the entity's layout and screen menu,
 * builds the child controls around one shared TicketViewModel, and then creates a new ticket or
 * opens a stored one. Category buttons fill the item grid, and an item tile runs AddOrder.
 * AddOrder checks the licence, the user's right, the ticket's state and its terminal, picks a
 * portion, attaches default modifiers recursively and appends the order to TicketModel.Orders. The
 * db field lives as long as the control and serves most lookups, while several methods open
 * short-lived contexts. Closing, changing table, moving orders and settling all go through
 * CloseTicket into HandleCloseTicket, which may report back through the caller's close callback.
 */
using CalmeVia.Common;
using CalmeVia.PaymentModule;
using FlexButton;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Objects;
using EvvaTra.Localize;
using EvvaTra.MyEnums;
using EvvaTra.Printing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MenuItem = EvvaTra.Domain.Models.Menu.MenuItem;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for ordertakingcontrol.xaml
    /// </summary>
    public partial class OrderTakingControl : UserControl
    {
        /// <summary>
        /// Shared state for the whole screen. Initialize hands this same instance to every child
        /// control, and its TicketModel is the ticket being edited.
        /// </summary>
        public TicketViewModel TicketViewModel;
        /// <summary>
        /// Two ModifierControl instances share the view model. This one carries the "OrderModifier"
        /// close parameter, and ModifierItemModifierCtrl carries "ModifierItemModifier". Initialize
        /// registers both on the view model and starts both hidden.
        /// </summary>
        ModifierControl OrderModifierCtrl;
        ModifierControl ModifierItemModifierCtrl;
        TicketTypeControl TicketTypeCtrl;
        OrderSourceControl OrderSourceCtrl;
        /// <summary>
        /// Picked in Initialize from the layout's screenManuId, or else from the terminal's.
        /// LoadMenuCategories reads its Id and DefaultCategoryId, so it must be set before
        /// categories load.
        /// </summary>
        private ScreenMenu ScreenMenu;
        OrderPanelControl OrderPnlCtrl;
        /// <summary>
        /// Layout of the entity the ticket belongs to. It can be null when no constructor lookup
        /// finds one, and Initialize then falls back to the terminal's screen menu.
        /// </summary>
        EntityLayout _entityLayout;
        TicketTitleControl ticketTitleControl;
        SettleWindow settleWindow;
        public TabItem QuickServiceOrderTab;
        /// <summary>
        /// Caller's callback, which HandleCloseTicket invokes with a flag, the ticket and
        /// QuickServiceOrderTab. The flag is false only on the path that releases an empty or New
        /// ticket without saving.
        /// </summary>
        private Action<bool, Ticket, object> _OnCloseTicketAction;
        /// <summary>
        /// Print processor shared by the background print job in HandleCloseTicket and by the
        /// receipt helper.
        /// </summary>
        private PrintJobProcessor pp = new PrintJobProcessor();
        /// <summary>
        /// Ticket operations this control delegates to: saving, modifying, moving orders, totals,
        /// minimum-modifier checks and releasing the entity.
        /// </summary>
        public ActionTickets actionTickets = new ActionTickets();
        /// <summary>
        /// One context for the life of the control. Objects it loads stay tracked, so
        /// LoadUnSettledTicket and ChangeTable can change them and call SaveChanges on this same
        /// context.
        /// </summary>
        private EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();

        /// <summary>
        /// Opens the screen for an entity, either with a fresh ticket when ticket is null or with a
        /// stored unsettled ticket. Customer is applied only to a fresh ticket.
        /// </summary>
        public OrderTakingControl(Action<bool, Ticket, object> OnCloseTicketAction, Entity dineInTable, int GuestCount = 0, Ticket ticket = null, Client Customer = null)
        {
            InitializeComponent();
            // A positive EntityLayoutId ties the entity to a layout directly. Otherwise the entity
            // is searched as a layout's quick-service entity and then as its delivery entity, so
            // _entityLayout can end up null.
            if (dineInTable.EntityLayoutId != null && dineInTable.EntityLayoutId > 0)
            {
                if (dineInTable.EntityLayout == null)
                    dineInTable.EntityLayout = db.EntityLayoutsList.FirstOrDefault(x => x.Id == dineInTable.EntityLayoutId);
                _entityLayout = dineInTable.EntityLayout;
            }
            else
            {
                _entityLayout = db.EntityLayoutsList.FirstOrDefault(x => x.QsEntityId == dineInTable.Id) ??
                                db.EntityLayoutsList.FirstOrDefault(x => x.DeliveryEntityId == dineInTable.Id);
            }

            // Built from the resolved layout before Initialize, because Initialize binds every
            // child control to this instance.
            TicketViewModel = new TicketViewModel(_entityLayout);
            _OnCloseTicketAction = OnCloseTicketAction;
            // Initialize must run before the ticket is created or loaded. It builds
            // TicketTypeCtrl, OrderSourceCtrl and ticketTitleControl, and the ticket paths call
            // into all three.
            Initialize();

            //Load Ticket if ticket is not null
            if (ticket == null)
            {
                //Create new Ticket
                CreateNewTicket(dineInTable, GuestCount);
                // Applied only after CreateNewTicket, since that method replaces TicketModel. The
                // null checks cover NewTicketBase returning null.
                if (TicketViewModel != null && TicketViewModel.TicketModel != null && Customer != null)
                {
                    TicketViewModel.TicketModel.Client = Customer;
                    TicketViewModel.TicketModel.ClientId = Customer.Id;
                }
            }
            else
            {
                if (ticket.Entity != null && dineInTable != null)
                {
                    // The passed entity's layout id is copied onto the ticket's own Entity object
                    // before the ticket is opened.
                    ticket.Entity.EntityLayoutId = dineInTable.EntityLayoutId;
                }

                // The client is loaded through db only when the ticket has an id but no Client
                // object.
                if (ticket.ClientId > 0 && ticket.Client == null)
                {
                    ticket.Client = db.ClientsList.FirstOrDefault(c => c.Id == ticket.ClientId);
                }

                // LoadUnSettledTicket loads the ticket again by Id from db, so the object that
                // becomes TicketModel is the one tracked by this control's context, not the
                // instance passed in.
                LoadUnSettledTicket(ticket, GuestCount);
            }
        }

        /// <summary>
        /// Reopens a ticket as given, without loading it again, and takes the layout from the
        /// ticket's entity. Unlike the other constructor, it does not check which terminal holds
        /// the ticket and does not lock it.
        /// </summary>
        public OrderTakingControl(Action<bool, Ticket, object> OnCloseTicketAction, Ticket ticket)
        {
            InitializeComponent();

            if (ticket != null)
            {
                // A ticket that arrives without its Entity gets it from db by EntityId. Its layout
                // is then resolved as in the first constructor: by EntityLayoutId, or else as a
                // quick-service or delivery entity.
                if (ticket.Entity == null)
                {
                    ticket.Entity = db.EntityList.FirstOrDefault(x => x.Id == ticket.EntityId);
                }

                if (ticket.Entity != null)
                {
                    if (ticket.Entity.EntityLayoutId != null && ticket.Entity.EntityLayoutId > 0)
                    {
                        if (ticket.Entity.EntityLayout == null)
                            ticket.Entity.EntityLayout = db.EntityLayoutsList.FirstOrDefault(x => x.Id == ticket.Entity.EntityLayoutId);
                    }
                    else
                    {
                        ticket.Entity.EntityLayout = db.EntityLayoutsList.FirstOrDefault(x => x.QsEntityId == ticket.Entity.Id);
                        if (ticket.Entity.EntityLayout == null)
                        {
                            ticket.Entity.EntityLayout = db.EntityLayoutsList.FirstOrDefault(x => x.DeliveryEntityId == ticket.Entity.Id);
                        }
                    }
                }

            }



            // These lookups run only when the values are still null, so they do nothing after the
            // block above has filled them.
            if (ticket.Entity == null)
            {
                ticket.Entity = db.EntityList.FirstOrDefault(x => x.Id == ticket.EntityId);
            }
            if (ticket.ClientId > 0 && ticket.Client == null)
            {
                ticket.Client = db.ClientsList.FirstOrDefault(c => c.Id == ticket.ClientId);
            }

            // _entityLayout must be set before Initialize, which picks the screen menu from it.
            _entityLayout = ticket.Entity.EntityLayout;

            TicketViewModel = new TicketViewModel(ticket.Entity.EntityLayout);
            _OnCloseTicketAction = OnCloseTicketAction;

            Initialize();

            // The view model and every child control exist at this point, so ReOpenTicket can fill
            // the ticket-type and order-source selectors.
            ReOpenTicket(ticket);
        }

        /// <summary>
        /// Builds the screen around TicketViewModel. It binds the search command, picks the screen
        /// menu, recreates each child control inside its host grid and loads the categories. Each
        /// host grid is cleared before its control is added, so the grid holds one instance of each
        /// child.
        /// </summary>
        private void Initialize()
        {
            // Routes the OpenSearch command to the same handler as the search button. That handler
            // does not read the null sender and arguments.
            CommandBindings.Add(new CommandBinding(PosCommands.OpenSearch, delegate(object s,ExecutedRoutedEventArgs e ) { BtnSearchItem_Click(null, null); }));

            // In WPF, child elements inherit this DataContext unless they set their own, so the
            // bindings resolve against the shared view model.
            DataContext = TicketViewModel;

            TicketViewModel.CloseTicketAction = _OnCloseTicketAction;

            // A layout with a positive screenManuId chooses the menu, and otherwise the terminal's
            // menu is used. SingleOrDefault gives null when no menu matches and throws if more
            // than one does.
            if (_entityLayout != null && _entityLayout.screenManuId != null && _entityLayout.screenManuId > 0)
                ScreenMenu = db.ScreenMenusList.FirstOrDefault(x => x.Id == _entityLayout.screenManuId);
            else
                ScreenMenu = db.ScreenMenusList.Where(x => x.Id == CalmeVia.Global.Settings.ThisTerminal.screenManuId).SingleOrDefault();

            // The title control is kept in a field because LoadUnSettledTicket later switches it
            // between read-only and open.
            TicketTitleBar.Children.Clear();
            ticketTitleControl = new TicketTitleControl(TicketViewModel);
            TicketTitleBar.Children.Add(ticketTitleControl);

            GridActionButtonControl.Children.Clear();
            // The action bar receives this control's three table operations as callbacks, so a
            // table change, a new ticket or an order move runs here against db and
            // TicketViewModel.
            OrderActionControl ctrl = new OrderActionControl(TicketViewModel, ChangeTable, AddNewTicket, MoveOrders);
            GridActionButtonControl.Children.Add(ctrl);

            GridTicketType.Children.Clear();
            // Kept in fields because the ticket paths later call LoadTicketTypes and SetTicketType
            // on this control, and LoadOrderSources and SetOrderSource on the order-source
            // control.
            TicketTypeCtrl = new TicketTypeControl(TicketViewModel);
            GridTicketType.Children.Add(TicketTypeCtrl);

            GridOrderSource.Children.Clear();
            OrderSourceCtrl = new OrderSourceControl(TicketViewModel);
            GridOrderSource.Children.Add(OrderSourceCtrl);

            GridOrderPanel.Children.Clear();
            OrderPnlCtrl = new OrderPanelControl(TicketViewModel);
            GridOrderPanel.Children.Add(OrderPnlCtrl);
            // The view model keeps references to the order panel and to both modifier controls so
            // it can drive them directly.
            TicketViewModel.TicketOrderPanel = OrderPnlCtrl;

            GridTicketTotals.Children.Clear();
            TicketTotalControl ctrlT = new TicketTotalControl(TicketViewModel);
            GridTicketTotals.Children.Add(ctrlT);

            GridModification.Children.Clear();
            OrderModifierCtrl = new ModifierControl(TicketViewModel);
            // The two modifier panels differ in background and close parameter only, and the
            // parameter tells their close buttons apart.
            OrderModifierCtrl.Background = CalmeVia.Common.Theme.Panel;
            OrderModifierCtrl.BtnClose.CommandParameter = "OrderModifier";
            GridModification.Children.Add(OrderModifierCtrl);
            TicketViewModel.OrderModifierControl = OrderModifierCtrl;
            TicketViewModel.OrderModifierCtrl = OrderModifierCtrl;

            GridModItemModification.Children.Clear();
            ModifierItemModifierCtrl = new ModifierControl(TicketViewModel);
            ModifierItemModifierCtrl.Background = CalmeVia.Common.Theme.PanelAlt;
            ModifierItemModifierCtrl.BtnClose.CommandParameter = "ModifierItemModifier";
            GridModItemModification.Children.Add(ModifierItemModifierCtrl);
            TicketViewModel.ModifierItemModifierControl = ModifierItemModifierCtrl;

            // Categories load last, after ScreenMenu is set. LoadMenuCategories also fills the
            // item grid for the default category.
            LoadMenuCategories();
            // Both modifier panels start hidden, and other code shows them when needed.
            GridModification.Visibility = Visibility.Hidden;
            GridModItemModification.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// After a Yes answer, replaces TicketModel with a fresh ticket for the given entity. The
        /// ticket shown before is not saved here.
        /// </summary>
        void AddNewTicket(Entity dineInTable, int GuestCount)
        {
            if (MyMessageBox.MyQuestion("Create New Ticket?", "") == System.Windows.Forms.DialogResult.Yes)
            {
                CreateNewTicket(dineInTable, GuestCount);
            }
        }

        /// <summary>
        /// Moves the whole ticket to another entity. The new EntityId is written straight to the
        /// stored ticket through db, and the ticket then goes through the normal close path. The
        /// picker shows the layout whose layout items contain the current entity.
        /// </summary>
        void ChangeTable()
        {
            int EntityId = TicketViewModel.TicketModel.Entity.Id;
            int EntityLayoutId = db.EntityLayoutItemsList.FirstOrDefault(i => i.EntityId == EntityId).EntityLayoutId;

            TableSelectWindow s = new TableSelectWindow(db.EntityLayoutsList.FirstOrDefault(x => x.Id == EntityLayoutId), TicketViewModel.TicketModel.EntityId);
            s.Owner = CalmeVia.Global.Windows.shellWindow;

            if (s.ShowDialog() == true)
            {
                Entity selectedTable = s.SelectedTable;

                if (selectedTable != null)
                {
                    // The stored row is loaded and updated, rather than TicketModel, and that
                    // change is saved before CloseTicket runs its own save or modify.
                    Ticket ticket = db.TicketsList.Where(x => x.Id == TicketViewModel.TicketModel.Id).Single();
                    ticket.EntityId = selectedTable.Id;
                    db.Entry(ticket).State = EntityState.Modified;
                    db.SaveChanges();
                    CloseTicket();
                }
            }
        }

        /// <summary>
        /// Moves the selected orders to another table's ticket, then drops them and their
        /// compliments from the ticket on screen and recalculates its totals. An empty or null
        /// list does nothing.
        /// </summary>
        void MoveOrders(List<Order> MovingOrders)
        {
            if (MovingOrders == null || MovingOrders.Count() == 0) return;

            // The picker opens on the layout that contains the current entity, found the same way
            // as in ChangeTable.
            int EntityId = TicketViewModel.TicketModel.Entity.Id;
            int EntityLayoutId = db.EntityLayoutItemsList.FirstOrDefault(i => i.EntityId == EntityId).EntityLayoutId;

            TableSelectWindow s = new TableSelectWindow(db.EntityLayoutsList.FirstOrDefault(x => x.Id == EntityLayoutId), TicketViewModel.TicketModel.EntityId);
            s.Owner = CalmeVia.Global.Windows.shellWindow;

            if (s.ShowDialog() == true)
            {
                Entity selectedTable = s.SelectedTable;

                if (selectedTable != null)
                {
                    try
                    {
                        // Timers are paused while the orders move and the ticket closes, and the
                        // finally block resumes them on success or failure.
                        CalmeVia.Global.Settings.PauseAllTimers = true;

                        // The orders move in storage first. The local removals below run only if
                        // that call does not throw, so a failure leaves the ticket on screen
                        // unchanged.
                        actionTickets.MoveOrdersToAnotherTable(selectedTable.Id, MovingOrders, CalmeVia.Global.Settings.ThisUser.Id);
                        // Orders are matched by Id, while compliments are matched by the orders'
                        // LocalId. For example, moving an order with Id 4 and LocalId 7 removes
                        // that order and every compliment whose OrderLocalId is 7.
                        var movedIds = MovingOrders.Select(o => o.Id).ToList();
                        var movedOrders = TicketViewModel.TicketModel.Orders.Where(o => movedIds.Contains(o.Id)).ToList();
                        var movedLocalIds = movedOrders.Select(o => o.LocalId).ToList();
                        foreach (var ord in movedOrders)
                        {
                            TicketViewModel.TicketModel.Orders.Remove(ord);
                        }
                        // Their compliments moved with them, so the save below must not put them
                        // back on this ticket.
                        foreach (var comp in TicketViewModel.TicketModel.TicketCompliments.Where(c => movedLocalIds.Contains(c.OrderLocalId)).ToList())
                        {
                            TicketViewModel.TicketModel.TicketCompliments.Remove(comp);
                        }
                        // Totals are recalculated after both removals, so they cover only what
                        // stays on this ticket.
                        actionTickets.CalculateTotals(TicketViewModel.TicketModel);
                        CalmeVia.Common.MyMessageBox.MyInformation("Orders moved.\nTicket will close now...", "");
                        CloseTicket();
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.MyErrorMessage(ex.Message, "");
                    }
                    finally
                    {
                        CalmeVia.Global.Settings.PauseAllTimers = false;
                    }
                }
            }
        }

        /// <summary>
        /// Variant of CreateNewTicket that works through db, reads ticket types from the
        /// RevenueCenter set on the new ticket, and uses Single to find the entity to mark as
        /// opened.
        /// </summary>
        private void CreateNewTicketOld(Entity dineInTable, int GuestCount)
        {
            TicketViewModel.TicketModel = NewTicketBase(dineInTable, GuestCount);

            // Exactly one ticket type is assigned directly, and any other count leaves the choice
            // to TicketTypeCtrl.
            if (TicketViewModel.TicketModel.RevenueCenter.TicketTypes.Count() == 1)
            {
                TicketViewModel.TicketModel.TicketType = TicketViewModel.TicketModel.RevenueCenter.TicketTypes.FirstOrDefault();
            }
            else
            {
                TicketTypeCtrl.LoadTicketTypes(TicketViewModel.TicketModel.RevenueCenter);
            }


            // The order-source selector appears only when more than one source exists, and the
            // Cashier source is preselected below.
            if (db.OrderSourcesList.Count() > 1)
            {
                OrderSourceCtrl.LoadOrderSources();
            }
            else
                TicketViewModel.OrderSourcePanelVisibility = Visibility.Collapsed;

            // select cashier as a default
            OrderSource os = db.OrderSourcesList.Where(x => x.Type == enOrderSourceType.Cashier).FirstOrDefault();

            if (os == null)
            {
                CalmeVia.Common.ExMessageBox.Show("Ordersource Cashier not found!");
                return;
            }

            TicketViewModel.TicketModel.OrderSourceId = os.Id;
            OrderSourceCtrl.SetOrderSource(os);

            Entity TargetTable = db.EntityList.Single(x => x.Id == dineInTable.Id);
            TargetTable.Opened = true;
            TargetTable.OpenedTermId = CalmeVia.Global.Settings.ThisTerminal.Id;
            db.SaveChanges();
            TicketViewModel.RefreshScreen();
        }

        /// <summary>
        /// Builds a fresh ticket through NewTicketBase and then sets its ticket type and order
        /// source. It also marks the entity as opened by this terminal. If no Cashier order source
        /// exists, the method stops after the message, before the entity is opened and before
        /// RefreshScreen.
        /// </summary>
        private void CreateNewTicket(Entity dineInTable, int GuestCount)
        {
            TicketViewModel.TicketModel = NewTicketBase(dineInTable, GuestCount);

            var currentRevenueCenter = TicketViewModel.TicketModel.RevenueCenter;
            if (currentRevenueCenter != null)
            {
                // A short-lived context loads the revenue center with its TicketTypes included.
                // The list is therefore complete before the context is disposed.
                using (var db = new EvvaTra.Domain.DataContext())
                {
                    var rc = db.RevenueCentersList.Include("TicketTypes")
                                                  .FirstOrDefault(x => x.Id == currentRevenueCenter.Id);

                    // A revenue center that is not found gives an empty list. That count of 0,
                    // like any count other than 1, hands the choice to TicketTypeCtrl.
                    var revenueCenterTypes = rc?.TicketTypes.ToList() ?? new List<TicketType>();

                    if (revenueCenterTypes.Count == 1)
                    {
                        TicketViewModel.TicketModel.TicketType = revenueCenterTypes.First();
                    }
                    else
                    {
                        TicketTypeCtrl.LoadTicketTypes(rc);
                    }
                }
            }

            // One read of the order sources serves both the count and the Cashier search.
            using (var ctx = new EvvaTra.Domain.DataContext())
            {
                var sources = ctx.OrderSourcesList.ToList();
                if (sources.Count > 1)
                    OrderSourceCtrl.LoadOrderSources();
                else
                    TicketViewModel.OrderSourcePanelVisibility = Visibility.Collapsed;

                // The Cashier source is the default for every new ticket. Its Id is set on the
                // ticket and shown in the selector.
                var cashier = sources.FirstOrDefault(x => x.Type == enOrderSourceType.Cashier);
                if (cashier == null)
                {
                    CalmeVia.Common.ExMessageBox.Show("Ordersource Cashier not found!");
                    return;
                }

                TicketViewModel.TicketModel.OrderSourceId = cashier.Id;
                OrderSourceCtrl.SetOrderSource(cashier);

                // A missing entity is skipped without error. Otherwise it is flagged as opened by
                // this terminal and saved at once, before the ticket itself has been saved.
                var t = ctx.EntityList.FirstOrDefault(x => x.Id == dineInTable.Id);
                if (t != null)
                {
                    t.Opened = true;
                    t.OpenedTermId = CalmeVia.Global.Settings.ThisTerminal.Id;
                    ctx.SaveChanges();
                }
            }

            TicketViewModel.RefreshScreen();
        }

        /// <summary>
        /// Variant of NewTicketBase that works through db. It shows a stop message for a null
        /// entity and asks for guests whenever the entity has no open ticket, whatever count was
        /// passed. Other layouts reset the count to 0.
        /// </summary>
        private Ticket NewTicketBaseOld(Entity dineInTable, int GuestCount)
        {
            if (dineInTable == null)
            {
                MyMessageBox.MyStopMessage("Invalid Entity!!!", "");
                return null;
            }
            if (db.TicketsList.Where(x => x.IsClosed == false && x.EntityId == dineInTable.Id).Count() < 1)
            {
                EntityLayoutItem layoutItem = db.EntityLayoutItemsList.FirstOrDefault(x => x.EntityId == dineInTable.Id);
                if (layoutItem != null)
                {
                    EntityLayout layout = db.EntityLayoutsList.FirstOrDefault(x => x.Id == layoutItem.EntityLayoutId);
                    if (layout != null)
                    {
                        if (layout.EntityLayoutType == enEntityLayoutType.TableService && layout.CollectGuestCount == true)
                        {
                            GuestCountWindow s = new GuestCountWindow();
                            s.ShowDialog();
                            GuestCount = s.GuestCount;
                        }
                        else
                        {
                            GuestCount = 0;
                        }
                    }
                }

            }
            // create new ticket
            Ticket t = new Ticket();
            t.TicketStates = enTicketState.New;
            t.Entity = dineInTable;
            t.GuestCount = GuestCount;
            t.BranchId = CalmeVia.Global.Settings.ThisBranch.Id;
            t.TerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            t.CurrentTerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            // The ticket's DOB is taken from the newest business date.
            t.DOB = (from d in db.BusinessDatesList orderby d.DOB descending select d).FirstOrDefault().DOB;
            t.Note = "";
            t.TicketFullNumber = "";
            t.TicketLogs = "";
            t.TicketTags = "";
            t.LastUpdateTime = DateTime.Now;
            t.TransactionDate = DateTime.Now;
            t.LastPaymentDate = DateTime.Now;
            t.IsClosed = false;
            t.IsLocked = true;
            // The revenue center is loaded onto the entity itself when only its id is present, and
            // the ticket then shares that object.
            if (dineInTable.RevenueCenter == null && dineInTable.RevenueCenterId > 0)
            {
                dineInTable.RevenueCenter = db.RevenueCentersList.Where(x => x.Id == dineInTable.RevenueCenterId).FirstOrDefault();
            }
            t.RevenueCenterId = dineInTable.RevenueCenterId.Value;
            t.RevenueCenter = dineInTable.RevenueCenter;

            return t;
        }

        /// <summary>
        /// Builds an unsaved ticket in the New state and locked. The guest count prompt only
        /// appears when the entity has no open ticket, the caller passed no count, and the entity's
        /// layout is a TableService layout that collects guest counts.
        /// </summary>
        private Ticket NewTicketBase(Entity dineInTable, int GuestCount)
        {
            if (dineInTable == null)
                return null;

            // A short-lived context does the lookups. The returned ticket is never added to it,
            // and only RevenueCenter comes from it.
            using (var ctx = new EvvaTra.Domain.DataContext())
            {
                // The prompt is skipped when the table has an open ticket or the caller passed 2
                // guests. It appears for a free TableService table that collects guests when the
                // caller passed 0, and the number entered there is used.
                if (ctx.TicketsList.Count(x => x.IsClosed == false && x.EntityId == dineInTable.Id) < 1 && GuestCount < 1)
                {
                    var layoutItem = ctx.EntityLayoutItemsList.Include("EntityLayout")
                                                              .FirstOrDefault(x => x.EntityId == dineInTable.Id);

                    if (layoutItem?.EntityLayout != null)
                    {
                        var layout = layoutItem.EntityLayout;
                        if (layout.EntityLayoutType == enEntityLayoutType.TableService && layout.CollectGuestCount)
                        {
                            GuestCountWindow s = new GuestCountWindow();
                            s.ShowDialog();
                            GuestCount = s.GuestCount;
                        }
                    }
                }

                // The newest business date becomes the ticket's DOB. With no business dates, the
                // current time is used.
                var businessDate = ctx.BusinessDatesList
                                      .OrderByDescending(x => x.DOB)
                                      .FirstOrDefault()?.DOB ?? DateTime.Now;

                var rc = (RevenueCenter)null;
                if (dineInTable.RevenueCenterId != null && dineInTable.RevenueCenterId > 0)
                {
                    rc = ctx.RevenueCentersList.FirstOrDefault(x => x.Id == dineInTable.RevenueCenterId);
                }

                var t = new Ticket
                {
                    TicketStates = enTicketState.New,
                    EntityId = dineInTable.Id,
                    GuestCount = GuestCount,
                    BranchId = CalmeVia.Global.Settings.ThisBranch.Id,
                    TerminalId = CalmeVia.Global.Settings.ThisTerminal.Id,
                    CurrentTerminalId = CalmeVia.Global.Settings.ThisTerminal.Id,
                    DOB = businessDate,
                    Note = "",
                    TicketFullNumber = "",
                    TicketLogs = "",
                    TicketTags = "",
                    LastUpdateTime = DateTime.Now,
                    TransactionDate = DateTime.Now,
                    LastPaymentDate = DateTime.Now,
                    IsClosed = false,
                    IsLocked = true
                };

                // With no revenue center id, the ticket gets 0 and a null RevenueCenter. An id of
                // 0 or below is copied but not looked up, so RevenueCenter stays null for it too.
                t.RevenueCenterId = dineInTable.RevenueCenterId.GetValueOrDefault();
                t.RevenueCenter = rc;

                return t;
            }
        }

        /// <summary>
        /// Opens a stored ticket from db and decides whether this terminal may edit it. The method
        /// then rebuilds display text for orders and modifiers, fills the ticket-type and
        /// order-source selectors, and refreshes the screen.
        /// </summary>
        void LoadUnSettledTicket(Ticket ticket, int GuestCount)
        {
            Ticket TicketToOpen = db.TicketsList.FirstOrDefault(x => x.Id == ticket.Id);
            Terminal t = null;
            // A CurrentTerminalId of 0 counts as free. A ticket held by terminal 3 and opened on
            // terminal 5 becomes read-only unless AllowAccessLockedTicketInWriteMode is set.
            // Opened on terminal 3, the same ticket is taken over.
            if (TicketToOpen.CurrentTerminalId != 0 && TicketToOpen.CurrentTerminalId != CalmeVia.Global.Settings.ThisTerminal.Id && !CalmeVia.Global.Settings.AllowAccessLockedTicketInWriteMode)
            {
                ticketTitleControl.SetAsReadOnly();
                t = db.TerminalsList.FirstOrDefault(x => x.Id == TicketToOpen.CurrentTerminalId);
                // The read-only branch saves nothing, so the other terminal keeps its hold on the
                // ticket.
                CalmeVia.Common.MyMessageBox.MyStopMessage("Ticket is locked in " + t.Name + ".\nTicket is available for you as read only", "");
            }
            else
            {
                ticketTitleControl.SetAsOpen();
                //open Ticket
                TicketToOpen.CurrentTerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
                // This terminal takes over the ticket and locks it. The change is saved at once,
                // so other terminals see the hold before any edit.
                TicketToOpen.IsLocked = true;
                db.SaveChanges();
            }
            TicketViewModel.TicketModel = TicketToOpen;

            if (TicketViewModel.TicketModel.ClientId > 0 && TicketViewModel.TicketModel.Client == null)
            {
                TicketViewModel.TicketModel.Client = db.ClientsList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.ClientId);
            }

            // Each modifier's caption is rebuilt as name x quantity from the cached StaticData
            // portions. For example, a portion whose item is Cheese with a quantity of 2 reads
            // "Cheese x 2". Each order's display names follow the language setting.
            foreach (Order o in TicketViewModel.TicketModel.Orders)
            {
                if (o.OrderModifiers != null && o.OrderModifiers.Count > 0)
                    foreach (OrderModifier om in o.OrderModifiers)
                    {
                        MenuItemPortion mip = StaticData.menuItemPortions.FirstOrDefault(x => x.Id == om.MenuItemPortionId);
                        om.OrderModifierText = string.Format("{0} x {1}", mip.menuItem.ItemName, om.Quantity);
                    }
                if (CalmeVia.Global.Settings.IsLocalLanguage)
                {
                    o.DisplayItemName = o.MenuItemAltName;
                    o.DisplayPortionName = o.PortionAltName;
                }
                else
                {
                    o.DisplayItemName = o.MenuItemName;
                    o.DisplayPortionName = o.PortionName;
                }
            }

            // When the revenue center has exactly one ticket type, it is assigned. Otherwise the
            // selector is filled and set to the ticket's stored type.
            if (TicketViewModel.TicketModel.RevenueCenter.TicketTypes.Count() == 1)
            {
                TicketViewModel.TicketModel.TicketType = TicketViewModel.TicketModel.RevenueCenter.TicketTypes.FirstOrDefault();
            }
            else
            {
                TicketTypeCtrl.LoadTicketTypes(TicketViewModel.TicketModel.RevenueCenter);
                TicketTypeCtrl.SetTicketType(TicketViewModel.TicketModel.TicketType);
            }

            // The order-source panel is collapsed when there is one source or none.
            if (db.OrderSourcesList.Count() > 1)
            {
                OrderSourceCtrl.LoadOrderSources();
            }
            else
                TicketViewModel.OrderSourcePanelVisibility = Visibility.Collapsed;

            // The source is found in the global cached list, not in db. If the ticket's source is
            // not there, the selector is not set here.
            OrderSource os = CalmeVia.Global.Data.OrderSourceList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.OrderSourceId);
            if (os != null)
                OrderSourceCtrl.SetOrderSource(os);

            TicketViewModel.RefreshScreen();
        }

        /// <summary>
        /// Shows the given ticket as it is. It uses the same display and selector setup as
        /// LoadUnSettledTicket but does not load the ticket again, check the holding terminal or
        /// save.
        /// </summary>
        void ReOpenTicket(Ticket ticket)
        {
            TicketViewModel.TicketModel = ticket;

            // Modifier captions and display names are rebuilt the same way as in
            // LoadUnSettledTicket.
            foreach (Order o in TicketViewModel.TicketModel.Orders)
            {
                if (o.OrderModifiers != null && o.OrderModifiers.Count > 0)
                    foreach (OrderModifier om in o.OrderModifiers)
                    {
                        MenuItemPortion mip = StaticData.menuItemPortions.FirstOrDefault(x => x.Id == om.MenuItemPortionId);
                        om.OrderModifierText = string.Format("{0} x {1}", mip.menuItem.ItemName, om.Quantity);
                    }
                if (CalmeVia.Global.Settings.IsLocalLanguage)
                {
                    o.DisplayItemName = o.MenuItemAltName;
                    o.DisplayPortionName = o.PortionAltName;
                }
                else
                {
                    o.DisplayItemName = o.MenuItemName;
                    o.DisplayPortionName = o.PortionName;
                }
            }

            if (TicketViewModel.TicketModel.RevenueCenter.TicketTypes.Count() == 1)
            {
                TicketViewModel.TicketModel.TicketType = TicketViewModel.TicketModel.RevenueCenter.TicketTypes.FirstOrDefault();
            }
            else
            {
                TicketTypeCtrl.LoadTicketTypes(TicketViewModel.TicketModel.RevenueCenter);
                TicketTypeCtrl.SetTicketType(TicketViewModel.TicketModel.TicketType);
            }


            if (db.OrderSourcesList.Count() > 1)
            {
                OrderSourceCtrl.LoadOrderSources();
            }
            else
                TicketViewModel.OrderSourcePanelVisibility = Visibility.Collapsed;

            OrderSource os = CalmeVia.Global.Data.OrderSourceList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.OrderSourceId);
            if (os != null)
                OrderSourceCtrl.SetOrderSource(os);

            TicketViewModel.RefreshScreen();
        }

        /// <summary>
        /// Creates one button per category of ScreenMenu, in SortOrder. A category gets an image
        /// tile when the global bitmap list has an image tagged with its ImagePath, and a text
        /// block otherwise. The category whose Id matches DefaultCategoryId is highlighted and its
        /// items are loaded. If none matches, the item grid is left as it was.
        /// </summary>
        private void LoadMenuCategories()
        {
            GridCategory.Children.Clear();

            List<ScreenMenuCategory> screenMenuCategories = db.ScreenMenuCategoriesList.Where(x => x.ScreenMenuId == ScreenMenu.Id).OrderBy(o => o.SortOrder).ToList();
            ScreenMenuCategory SelectedCategory = null;

            foreach (ScreenMenuCategory i in screenMenuCategories)
            {
                // An empty ButtonText is filled from Name on the loaded object. This also gives
                // the local-language choice below a fallback.
                if (string.IsNullOrEmpty(i.ButtonText))
                    i.ButtonText = i.Name;

                // With the local language on and LocalButtonText empty, the title falls back to
                // ButtonText. A null result becomes an empty string.
                string ButtonTitle = (CalmeVia.Global.Settings.IsLocalLanguage ? (!string.IsNullOrEmpty(i.LocalButtonText) ? i.LocalButtonText : i.ButtonText) : i.ButtonText) ?? "";
                Image image = null;
                // The image is matched by comparing each bitmap's Tag text with the category's
                // ImagePath.
                if (CalmeVia.Global.Data.BmpList != null)
                    image = CalmeVia.Global.Data.BmpList.FirstOrDefault(x => x.Tag.ToString() == i.ImagePath);

                FlexButton.FlexButton btn = new FlexButton.FlexButton()
                {
                    Tag = i,
                    ButtonColor = CalmeVia.Common.Theme.Category
                };

                if (image != null)
                    ImageTile(btn, image.Source, ButtonTitle, i.MainFontSize, null);
                else
                    btn.Content = new TextBlock { Text = ButtonTitle, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, FontSize = i.MainFontSize > 0 ? i.MainFontSize : 15 };
                // Heights below 40 are replaced by 64, so 30 gives 64 and 50 stays 50. A font size
                // of 0 or less above gives 15.
                btn.Height = i.MainButtonHeight < 40 ? 64 : i.MainButtonHeight;

                GridCategory.Children.Add(btn);
                // Every category button shares one handler, which finds its category through Tag.
                btn.Click += BtnCategory_Click;
                if (ScreenMenu.DefaultCategoryId == i.Id)
                {
                    SelectedCategory = i;
                    ActivateCategoryButton(btn);
                }
            }

            if (SelectedCategory != null)
                LoadScreenMenu(SelectedCategory);
        }

        // Clean tile used for text-only items (no image assigned).
        static UIElement MenuItemTile(string name, double fontSize, decimal? price)
        {
            // The name uses the given font size, or 15 when that size is 0 or less. A price line
            // appears only when a price is known. It is formatted with N2 in the current culture,
            // so 1234.5 shows as 1,234.50 under an English culture.
            var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            stack.Children.Add(new TextBlock
            {
                Text = name,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                FontSize = fontSize > 0 ? fontSize : 15
            });
            if (price.HasValue)
                stack.Children.Add(new TextBlock
                {
                    Text = price.Value.ToString("N2"),
                    FontSize = 12,
                    FontWeight = FontWeights.Normal,
                    Opacity = 0.7,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 2, 0, 0)
                });
            return stack;
        }

        // Image tile: full-bleed photo, bottom gradient scrim, light name,
        // light price pill, a pressed state and a hidden accent ring that
        // marks the selected category.
        static void ImageTile(FlexButton.FlexButton button, System.Windows.Media.ImageSource picture, string name, double fontSize, decimal? price)
        {
            // Padding is cleared and the content stretched, so the photo fills the whole button.
            // The item colour is set here for categories as well as items.
            button.ButtonColor = CalmeVia.Common.Theme.Item;
            button.Padding = new Thickness(0);
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.VerticalContentAlignment = VerticalAlignment.Stretch;

            // Later children of a Grid draw on top. The layers go photo, scrim, caption, optional
            // price, press overlay, then the selection ring.
            var panel = new Grid();

            // The photo, with rounded corners.
            panel.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(10),
                Background = new ImageBrush(picture)
                {
                    Stretch = Stretch.UniformToFill,
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center
                }
            });

            // Bottom scrim keeps the name legible over any photo.
            var scrim = new System.Windows.Media.LinearGradientBrush
            {
                StartPoint = new System.Windows.Point(0, 0),
                EndPoint = new System.Windows.Point(0, 1)
            };
            // The gradient runs from the top to the bottom of the tile. It stays fully transparent
            // down to 45% of the height and then darkens toward the bottom edge.
            scrim.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(0, 0, 0, 0), 0.45));
            scrim.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(120, 0, 0, 0), 0.7));
            scrim.GradientStops.Add(new System.Windows.Media.GradientStop(System.Windows.Media.Color.FromArgb(225, 0, 0, 0), 1));
            // A frozen brush is read-only in WPF, which lets it be shared and skips change
            // notification.
            scrim.Freeze();
            panel.Children.Add(new Border { CornerRadius = new CornerRadius(10), Background = scrim });

            // Menu-item name, always over the dark scrim.
            var caption = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(10, 0, 10, 9)
            };
            // MaxHeight limits the name to about two and a half lines, which is 40.5 units at the
            // default size of 15. Longer text is cut with an ellipsis.
            caption.Children.Add(new TextBlock
            {
                Text = name,
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = fontSize > 0 ? fontSize : 15,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxHeight = (fontSize > 0 ? fontSize : 15) * 2.7,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 6, ShadowDepth = 1, Direction = 270, Opacity = 0.6
                }
            });
            panel.Children.Add(caption);

            // Price pill: near-white pill with dark text.
            if (price.HasValue)
            {
                // The price pill sits in the top-right corner, away from the caption at the
                // bottom.
                panel.Children.Add(new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 8, 8, 0),
                    Padding = new Thickness(8, 2, 8, 3),
                    CornerRadius = new CornerRadius(11),
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(235, 255, 255, 255)),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        BlurRadius = 6, ShadowDepth = 1, Direction = 270, Opacity = 0.35
                    },
                    Child = new TextBlock
                    {
                        Text = price.Value.ToString("N2"),
                        Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(31, 41, 55)),
                        FontSize = 12.5,
                        FontWeight = FontWeights.Bold
                    }
                });
            }

            // Pressed dim bound to FlexButton.IsPressed.
            var press = new Border
            {
                CornerRadius = new CornerRadius(10),
                Background = System.Windows.Media.Brushes.Black,
                Opacity = 0,
                IsHitTestVisible = false
            };
            var pressStyle = new Style(typeof(Border));
            var pressTrigger = new DataTrigger
            {
                Binding = new System.Windows.Data.Binding("IsPressed") { Source = button },
                Value = true
            };
            pressTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 0.25));
            pressStyle.Triggers.Add(pressTrigger);
            press.Style = pressStyle;
            panel.Children.Add(press);

            // Accent ring, shown by ActivateCategoryButton for the selected category.
            panel.Children.Add(new Border
            {
                Name = "SelectedRing",
                CornerRadius = new CornerRadius(10),
                BorderBrush = CalmeVia.Common.Theme.Accent,
                BorderThickness = new Thickness(3),
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            });

            // ActivateCategoryButton looks for the ring by its Name among the Grid's Border
            // children, so this Grid must stay the button's direct Content.
            button.Content = panel;
        }

        /// <summary>
        /// The clicked button's Tag holds the category set in LoadMenuCategories. Items are loaded
        /// before the button is highlighted.
        /// </summary>
        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            FlexButton.FlexButton btn = sender as FlexButton.FlexButton;
            ScreenMenuCategory menuCategory = btn.Tag as ScreenMenuCategory;

            LoadScreenMenu(menuCategory);

            ActivateCategoryButton(btn);
        }

        /// <summary>
        /// Rebuilds the item grid for one category. It keeps only screen items whose menu item is
        /// active, shows each at the lowest price among its menu item's portions, and lays the
        /// buttons out row by row in Category.ColumnCount columns, sorted by Name.
        /// </summary>
        private void LoadScreenMenu(ScreenMenuCategory Category)
        {
            GridScreenMenuItems.Children.Clear();
            GridScreenMenuItems.RowDefinitions.Clear();
            GridScreenMenuItems.ColumnDefinitions.Clear();

            // The active-item filter runs inside the same query through db.menuItemsList.Any.
            // Screen items of inactive menu items therefore never reach the grid.
            List<ScreenMenuItem> screenMenuItems = db.ScreenMenuItemsList
                .Where(x => x.ScreenMenuCategoryId == Category.Id &&
                            db.menuItemsList.Any(m => m.Id == x.MenuItemId && m.IsActive))
                .ToList();

            var menuItemIds = screenMenuItems.Select(x => x.MenuItemId).Distinct().ToList();
            // Portions priced 10, 14 and 18 for one menu item give that item a tile price of 10. A
            // menu item with no portions has no entry here and shows no price.
            Dictionary<int, decimal> mipPrices = db.menuItemPortionsList
                .Where(p => menuItemIds.Contains(p.MenuItemId))
                .GroupBy(p => p.MenuItemId)
                .Select(g => new { Key = g.Key, Price = g.Min(p => p.Price) })
                .ToDictionary(x => x.Key, x => x.Price);

            // 10 items in 4 columns give 10 / 4 = 2 plus 1, so 3 rows. 8 items also give 3 rows,
            // and the last row stays empty.
            int rowCount = (screenMenuItems.Count / Category.ColumnCount) + 1;

            for (int i = 0; i < Category.ColumnCount; i++)
            {
                GridScreenMenuItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            for (int i = 0; i < rowCount; i++)
            {
                // Every row has the category's fixed MenuItemButtonHeight, and the columns share
                // the width equally.
                GridScreenMenuItems.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Category.MenuItemButtonHeight) });
            }


            int RowCount = 0;
            int ColumnCount = 0;
            Image image = null;
            string ItemName = "";

            // Items are placed in Name order, not in the order the query returned them.
            foreach (ScreenMenuItem screenMenuItem in screenMenuItems.OrderBy(x => x.Name).ToList())
            {
                if (string.IsNullOrEmpty(screenMenuItem.ButtonText))
                    screenMenuItem.ButtonText = screenMenuItem.Name;

                // The label is chosen as for categories: the local text when the local language is
                // on and the local text is set, otherwise ButtonText, and an empty string for
                // null.
                ItemName = (CalmeVia.Global.Settings.IsLocalLanguage ? (!string.IsNullOrEmpty(screenMenuItem.LocalButtonText) ? screenMenuItem.LocalButtonText : screenMenuItem.ButtonText) : screenMenuItem.ButtonText) ?? "";
                image = null;
                if (CalmeVia.Global.Data.BmpList != null)
                    image = CalmeVia.Global.Data.BmpList.FirstOrDefault(x => x.Tag.ToString() == screenMenuItem.ImagePath);

                FlexButton.FlexButton btn = new FlexButton.FlexButton()
                {
                    Tag = screenMenuItem,
                    Padding = new Thickness(0),
                };
                btn.Click += MenuItem_Click;
                decimal p;
                // Image items get the photo tile and keep its item colour. Text items get the
                // plain tile with the item colour set here.
                if (image != null)
                    ImageTile(btn, image.Source, ItemName, screenMenuItem.FontSize, mipPrices.TryGetValue(screenMenuItem.MenuItemId, out p) ? (decimal?)p : null);
                else
                {
                    btn.Content = MenuItemTile(ItemName, screenMenuItem.FontSize, mipPrices.TryGetValue(screenMenuItem.MenuItemId, out p) ? (decimal?)p : null);
                    btn.ButtonColor = CalmeVia.Common.Theme.Item;
                }
                Grid.SetRow(btn, RowCount);
                Grid.SetColumn(btn, ColumnCount);
                GridScreenMenuItems.Children.Add(btn);

                // The column wraps after index Category.ColumnCount - 1. With 3 columns, the
                // fourth item lands in row 1, column 0.
                if (ColumnCount == Category.ColumnCount - 1)
                {
                    ColumnCount = 0;
                    RowCount++;
                }
                else ColumnCount++;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ScreenMenuItem Item = (sender as FlexButton.FlexButton).Tag as ScreenMenuItem;
            AddOrder(Item);
            // The keypad goes back to 1 even when AddOrder stops early, so a typed quantity
            // applies to one tap only.
            SmallKeyPad.SelectedNumber = 1;
        }

        // Only sizes orderable at this branch are offered; a preselected
        // portion is accepted only if it is among them.
        private void AddOrder(ScreenMenuItem screenMenuItem, MenuItemPortion portionModel = null)
        {
            if (screenMenuItem == null) return;

            // The checks run in this order: licence, menu item, user right, closed ticket, then
            // holding terminal. Each one stops the method before an order is built.
            if (!CalmeVia.Licensing.LicenceManager.EnsureCanTakeOrders()) return;

            MenuItem menuItem = db.menuItemsList.Where(x => x.Id == screenMenuItem.MenuItemId).SingleOrDefault();
            if (menuItem == null) return;

            // A master login skips the AddNewOrder right check.
            if (!CalmeVia.Global.Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(CalmeVia.Global.Settings.ThisUser.UserRoleId, "AddNewOrder", true))
            {
                CalmeVia.Common.ExMessageBox.Show("Sorry " + CalmeVia.Global.Settings.ThisUser.Name + ".\nYou are not authorized!!!");
                return;
            }

            if (TicketViewModel.TicketModel.IsClosed)
            {
                CalmeVia.Common.MyMessageBox.MyStopMessage("Ticket is closed!", "");
                return;
            }
            // A ticket that no terminal holds is claimed by this terminal before the holding
            // check, which it then passes.
            if (TicketViewModel.TicketModel.CurrentTerminalId == 0)
                TicketViewModel.TicketModel.CurrentTerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            if (TicketViewModel.TicketModel.CurrentTerminalId != CalmeVia.Global.Settings.ThisTerminal.Id)
            {
                CalmeVia.Common.MyMessageBox.MyStopMessage("Ticket is opened in another terminal!", "");
                return;
            }


            // The Id is one past the highest Id on the ticket, so orders with Ids 1 and 3 give 4
            // and an empty ticket gives 1.
            int OrderId;
            if (TicketViewModel.TicketModel.Orders.Count < 1)
                OrderId = 1;
            else
                OrderId = TicketViewModel.TicketModel.Orders.Max(x => x.Id) + 1;

            Order newOrder = new Order();
            newOrder.OrderTag = new OrderTag();
            newOrder.Id = OrderId;
            // After the ticket's highest LocalId, as ModifyTicket numbers new lines of a saved
            // ticket, so a compliment on this line keeps matching it.
            newOrder.LocalId = TicketViewModel.TicketModel.Orders.Count < 1 ? 1 : TicketViewModel.TicketModel.Orders.Max(x => x.LocalId) + 1;
            newOrder.LastUpdateDateTime = DateTime.Now;
            newOrder.CreatedDateTime = DateTime.Now;
            newOrder.TerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            newOrder.MenuItemGroupId = menuItem.MenuItemGroupId;
            newOrder.MenuItemId = menuItem.Id;
            newOrder.MenuItemName = menuItem.ItemName;
            newOrder.MenuItemAltName = menuItem.SeconfName;
            // The quantity comes from the keypad, which MenuItem_Click resets to 1 afterwards.
            newOrder.Quantity = (decimal)SmallKeyPad.SelectedNumber;
            newOrder.IncreaseInventory = false;
            newOrder.Locked = false;
            newOrder.OrderStates = enOrderState.New;
            newOrder.OrderSubStates = enOrderSubState.Normal;
            newOrder.CreatingUserName = CalmeVia.Global.Settings.ThisUser.Name;

            // The screen item's portion settings are loaded once and cached on it. Items built by
            // the search already carry an empty list.
            if (screenMenuItem.screenMenuItemPortions == null)
                screenMenuItem.screenMenuItemPortions = db.ScreenMenuItemPortionsList.Where(x => x.ScreenMenuItemId == screenMenuItem.Id).ToList();
            // Availability filter: the picker only prompts when more than one
            // orderable size remains.
            var choices = PortionRules.Offered(menuItem, screenMenuItem.screenMenuItemPortions);
            PricedPortion choice;
            if (portionModel == null)
            {
                if (choices.Count < 1)
                {
                    // With nothing offered, the message tells apart an item whose portions exist
                    // but whose branch does not allow it from an item with no portions.
                    CalmeVia.Common.ExMessageBox.Show(menuItem.menuItemPortions.Count > 0 && !PortionRules.BranchAllowsItem(menuItem)
                        ? "Not available in this branch"
                        : "Item dont have any portion");
                    return;
                }
                if (choices.Count > 1)
                {
                    PortionSelectionWindow winPortionSelection = new PortionSelectionWindow(menuItem, choices) { ShowInTaskbar = false, Owner = CalmeVia.Global.Windows.shellWindow };
                    // Closing the picker, or confirming without a SelectedChoice, adds nothing.
                    if (winPortionSelection.ShowDialog() == true && winPortionSelection.SelectedChoice != null)
                        choice = winPortionSelection.SelectedChoice;
                    else
                        return;
                }
                else
                    choice = choices[0];
            }
            else
            {
                // Preselected portion: only sell it if it's orderable here.
                choice = choices.FirstOrDefault(x => x.Portion.Id == portionModel.Id);
                // A preselected portion that PortionRules does not offer here is refused, even
                // though the menu item has it.
                if (choice == null)
                {
                    CalmeVia.Common.ExMessageBox.Show("Not available in this branch");
                    return;
                }
            }
            portionModel = choice.Portion;
            // Portion names are stored only when the menu item has more than one portion. A
            // single-portion item gets an empty PortionName and leaves PortionAltName unset.
            if (menuItem.menuItemPortions.Count > 1)
            {
                newOrder.PortionName = portionModel.PortionName;
                newOrder.PortionAltName = portionModel.PortionAltName;
            }
            else
                newOrder.PortionName = "";

            // The decimal-to-int cast drops any fraction, so a multiplier of 2.5 gives a
            // PortionCount of 2.
            newOrder.PortionCount = (int)portionModel.Multiplier;
            newOrder.MenuItemPortionId = portionModel.Id;
            // An open item is sold at the price typed for it; closing the window keeps the
            // offered price.
            decimal? openItemPrice = null;
            if (menuItem.IsOpenItem)
            {
                OrderItemModifyWindow winOpenItemModify = new OrderItemModifyWindow { ShowInTaskbar = false, Owner = CalmeVia.Global.Windows.shellWindow };
                if (winOpenItemModify.ShowDialog() == true)
                    openItemPrice = winOpenItemModify.Price;
            }
            // Each of the portion's nine modifier group slots that holds a positive id adds that
            // group's default modifiers, in slot order.
            if (portionModel.ModifierGroupId1 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId1);
            }
            if (portionModel.ModifierGroupId2 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId2);
            }
            if (portionModel.ModifierGroupId3 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId3);
            }
            if (portionModel.ModifierGroupId4 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId4);
            }
            if (portionModel.ModifierGroupId5 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId5);
            }
            if (portionModel.ModifierGroupId6 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId6);
            }
            if (portionModel.ModifierGroupId7 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId7);
            }
            if (portionModel.ModifierGroupId8 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId8);
            }
            if (portionModel.ModifierGroupId9 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId9);
            }


            // A typed open-item price wins. Otherwise the order takes the price carried by the
            // chosen PricedPortion.
            newOrder.OrderPrice = openItemPrice ?? choice.Price;
            // The display names follow the language setting, so the order panel shows them without
            // a reload.
            if (CalmeVia.Global.Settings.IsLocalLanguage)
            {
                newOrder.DisplayItemName = newOrder.MenuItemAltName;
                newOrder.DisplayPortionName = newOrder.PortionAltName;
            }
            else
            {
                newOrder.DisplayItemName = newOrder.MenuItemName;
                newOrder.DisplayPortionName = newOrder.PortionName;
            }
            TicketViewModel.TicketModel.Orders.Add(newOrder);

            // Adding any order moves the ticket from New to NewOrders. HandleCloseTicket treats
            // a New ticket as having nothing to save.
            TicketViewModel.TicketModel.TicketStates = enTicketState.NewOrders;
            TicketViewModel.TicketModel.LastOrderDate = DateTime.Now;
            TicketViewModel.RefreshScreen();

            // Selected once the refreshed list holds the new order, so the order panel selects it
            // and opens its modifiers when they are still short.
            TicketViewModel.SelectedOrder1 = newOrder;
        }

        /// <summary>
        /// Variant of AddOrder that takes the MenuItem directly. It offers every portion at its own
        /// Price without branch filtering, has no open-item price, sets LocalId equal to Id and
        /// selects the order before refreshing.
        /// </summary>
        private void AddOrderOld(MenuItem menuItem, MenuItemPortion portionModel = null)
        {
            if (menuItem == null) return;

            if (!CalmeVia.Global.Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(CalmeVia.Global.Settings.ThisUser.UserRoleId, "AddNewOrder", true))
            {
                CalmeVia.Common.ExMessageBox.Show("Sorry " + CalmeVia.Global.Settings.ThisUser.Name + ".\nYou are not authorized!!!");
                return;
            }

            if (TicketViewModel.TicketModel.IsClosed)
            {
                CalmeVia.Common.MyMessageBox.MyStopMessage("Ticket is closed!", "");
                return;
            }
            if (TicketViewModel.TicketModel.CurrentTerminalId == 0)
                TicketViewModel.TicketModel.CurrentTerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            if (TicketViewModel.TicketModel.CurrentTerminalId != CalmeVia.Global.Settings.ThisTerminal.Id)
            {
                CalmeVia.Common.MyMessageBox.MyStopMessage("Ticket is opened in another terminal!", "");
                return;
            }

            int OrderId;
            if (TicketViewModel.TicketModel.Orders.Count < 1)
                OrderId = 1;
            else
                OrderId = TicketViewModel.TicketModel.Orders.Max(x => x.Id) + 1;

            Order newOrder = new Order();
            newOrder.OrderTag = new OrderTag();
            newOrder.Id = OrderId;
            newOrder.LocalId = OrderId;
            newOrder.LastUpdateDateTime = DateTime.Now;
            newOrder.CreatedDateTime = DateTime.Now;
            newOrder.TerminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            newOrder.MenuItemGroupId = menuItem.MenuItemGroupId;
            newOrder.MenuItemId = menuItem.Id;
            newOrder.MenuItemName = menuItem.ItemName;
            newOrder.MenuItemAltName = menuItem.SeconfName;
            newOrder.Quantity = (decimal)SmallKeyPad.SelectedNumber;
            newOrder.IncreaseInventory = false;
            newOrder.Locked = false;
            newOrder.OrderStates = enOrderState.New;
            newOrder.OrderSubStates = enOrderSubState.Normal;
            newOrder.CreatingUserName = CalmeVia.Global.Settings.ThisUser.Name;


            if (portionModel == null)
            {
                if (menuItem.menuItemPortions.Count < 1)
                {
                    CalmeVia.Common.ExMessageBox.Show("Item dont have any portion");
                    return;
                }
                else if (menuItem.menuItemPortions.Count > 1)
                {
                    // Each portion is wrapped with its own Price, and the chosen one is read back
                    // as SelectedPortion.
                    PortionSelectionWindow winPortionSelection = new PortionSelectionWindow(menuItem, menuItem.menuItemPortions.Select(p => new PricedPortion(p, p.Price))) { ShowInTaskbar = false, Owner = CalmeVia.Global.Windows.shellWindow };
                    if (winPortionSelection.ShowDialog() == true)
                    {
                        portionModel = winPortionSelection.SelectedPortion;
                        newOrder.PortionName = portionModel.PortionName;
                        newOrder.PortionAltName = portionModel.PortionAltName;
                    }
                    else
                        return;
                }
                else
                {
                    // A single portion is used without asking, and its name is left empty.
                    portionModel = menuItem.menuItemPortions.FirstOrDefault();
                    newOrder.PortionName = "";
                }
            }
            else
            {
                if (menuItem.menuItemPortions.Count > 1)
                {
                    newOrder.PortionName = portionModel.PortionName;
                    newOrder.PortionAltName = portionModel.PortionAltName;
                }
                else
                    newOrder.PortionName = "";
            }
            newOrder.PortionCount = (int)portionModel.Multiplier;
            newOrder.MenuItemPortionId = portionModel.Id;
            if (portionModel.ModifierGroupId1 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId1);
            }
            if (portionModel.ModifierGroupId2 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId2);
            }
            if (portionModel.ModifierGroupId3 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId3);
            }
            if (portionModel.ModifierGroupId4 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId4);
            }
            if (portionModel.ModifierGroupId5 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId5);
            }
            if (portionModel.ModifierGroupId6 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId6);
            }
            if (portionModel.ModifierGroupId7 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId7);
            }
            if (portionModel.ModifierGroupId8 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId8);
            }
            if (portionModel.ModifierGroupId9 > 0)
            {
                AttachDefaultModifiers(newOrder, portionModel.ModifierGroupId9);
            }


            // The price is always the portion's own Price here.
            newOrder.OrderPrice = portionModel.Price;
            TicketViewModel.TicketModel.Orders.Add(newOrder);

            TicketViewModel.SelectedOrder1 = newOrder;

            TicketViewModel.TicketModel.TicketStates = enTicketState.NewOrders;
            TicketViewModel.TicketModel.LastOrderDate = DateTime.Now;

            TicketViewModel.RefreshScreen();
        }

        /// <summary>
        /// Adds each item of the group that has a positive DefaultQuantity as a top-level
        /// OrderModifier on the order. It then walks the nine group slots of that item's portion
        /// and nests their defaults below it through AttachDefaultChildModifiers. An item with a
        /// default of 0 adds nothing, and its child groups are not visited either.
        /// </summary>
        private void AttachDefaultModifiers(Order order, int ModifierGroupId)
        {
            // The group is read from db with its ModifierGroupItems. An id that does not match any
            // group adds nothing.
            ModifierGroup modifierGroup = db.ModifierGroupsList.FirstOrDefault(x => x.Id == ModifierGroupId);

            if (modifierGroup != null)
            {
                foreach (ModifierGroupItem mi in modifierGroup.ModifierGroupItems)
                {
                    if (mi.DefaultQuantity > 0)
                    {
                        // A ParentMenuItemPortionId of 0 marks a modifier as attached to the order
                        // itself rather than to another modifier.
                        OrderModifier om = new OrderModifier()
                        {
                            ParentMenuItemPortionId = 0,
                            ModifierGroupId = modifierGroup.Id,
                            ModifierGroupItemId = mi.Id,
                            MenuItemPortionId = mi.MenuItemPortionId,
                            Quantity = mi.DefaultQuantity,
                            Price = mi.Price,
                            OrderModifierText = string.Format("{0} x {1}", mi.Name, mi.DefaultQuantity)
                        };


                        order.OrderModifiers.Add(om);


                        // The modifier item's own portion decides which child groups follow. It is
                        // read from db, not from the cached StaticData list.
                        MenuItemPortion modimip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == mi.MenuItemPortionId);
                        if (modimip.ModifierGroupId1 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId1);
                        }
                        if (modimip.ModifierGroupId2 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId2);
                        }
                        if (modimip.ModifierGroupId3 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId3);
                        }
                        if (modimip.ModifierGroupId4 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId4);
                        }
                        if (modimip.ModifierGroupId5 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId5);
                        }
                        if (modimip.ModifierGroupId6 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId6);
                        }
                        if (modimip.ModifierGroupId7 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId7);
                        }
                        if (modimip.ModifierGroupId8 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId8);
                        }
                        if (modimip.ModifierGroupId9 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId9);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same default rule one level down. Each item with a positive DefaultQuantity
        /// is added to the parent modifier's ChildOrdereModifiers with the parent portion's id, and
        /// the recursion goes on through that item's own portion groups.
        /// </summary>
        private void AttachDefaultChildModifiers(Order order, OrderModifier orderModifier, int ParentPortionId, int ModifierGroupId)
        {
            ModifierGroup modifierGroup = db.ModifierGroupsList.FirstOrDefault(x => x.Id == ModifierGroupId);
            if (modifierGroup != null)
            {
                foreach (ModifierGroupItem mi in modifierGroup.ModifierGroupItems)
                {
                    if (mi.DefaultQuantity > 0)
                    {
                        // Child modifiers also carry a direct reference to the order, which
                        // top-level modifiers get only through the order's collection.
                        OrderModifier om = new OrderModifier()
                        {
                            Order = order,
                            ParentMenuItemPortionId = ParentPortionId,
                            ModifierGroupId = modifierGroup.Id,
                            ModifierGroupItemId = mi.Id,
                            MenuItemPortionId = mi.MenuItemPortionId,
                            Quantity = mi.DefaultQuantity,
                            Price = mi.Price,
                            OrderModifierText = string.Format("{0} x {1}", mi.Name, mi.DefaultQuantity)
                        };

                        orderModifier.ChildOrdereModifiers.Add(om);

                        // Each child's own portion groups are visited in slot order, the same way
                        // as for top-level modifiers.
                        MenuItemPortion modimip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == mi.MenuItemPortionId);
                        if (modimip.ModifierGroupId1 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId1);
                        }
                        if (modimip.ModifierGroupId2 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId2);
                        }
                        if (modimip.ModifierGroupId3 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId3);
                        }
                        if (modimip.ModifierGroupId4 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId4);
                        }
                        if (modimip.ModifierGroupId5 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId5);
                        }
                        if (modimip.ModifierGroupId6 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId6);
                        }
                        if (modimip.ModifierGroupId7 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId7);
                        }
                        if (modimip.ModifierGroupId8 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId8);
                        }
                        if (modimip.ModifierGroupId9 > 0)
                        {
                            AttachDefaultChildModifiers(order, om, mi.MenuItemPortionId, modimip.ModifierGroupId9);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets every category button to the category colour. An image tile, found by its Grid
        /// content holding the SelectedRing border, switches to the item colour and shows the ring
        /// only when it is the clicked button. A clicked text button takes the accent colour. Every
        /// child of GridCategory is cast as a FlexButton.
        /// </summary>
        private void ActivateCategoryButton(object sender)
        {
            FlexButton.FlexButton btn = sender as FlexButton.FlexButton;
            foreach (object o in GridCategory.Children)
            {
                FlexButton.FlexButton b = o as FlexButton.FlexButton;

                b.ButtonColor = CalmeVia.Common.Theme.Category;

                if (b.Content is Grid c)
                {
                    Border ring = c.Children.OfType<Border>().FirstOrDefault(br => br.Name == "SelectedRing");
                    if (ring != null)
                    {
                        b.ButtonColor = CalmeVia.Common.Theme.Item;
                        ring.Visibility = (b == btn) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }

            // Image tiles show selection through the ring, so only a text button is recoloured
            // here.
            if (!(btn.Content is Grid))
                btn.ButtonColor = CalmeVia.Common.Theme.Accent;

        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set only while CloseTicket starts. CloseTicket returns at the first
                // await inside HandleCloseTicket, so the finally block can run before saving and
                // printing have finished.
                CalmeVia.Global.Settings.PausedZatchaAutoReporting = true;

                CloseTicket();
            }
            catch (Exception)
            {

            }
            finally
            {
                CalmeVia.Global.Settings.PausedZatchaAutoReporting = false;
            }
        }

        /// <summary>
        /// This method is async void, so callers cannot await it. Exceptions thrown after its first
        /// await go to the synchronization context rather than to the caller.
        /// </summary>
        async void CloseTicket()
        {
            await HandleCloseTicket();
        }

        // The first print job (by Id) assigned to this terminal, with its
        // printers and templates loaded.
        static PrintJob LoadTerminalPrintJob()
        {
            // Returns null when there is no terminal. Otherwise it loads the lowest-Id print job
            // linked to this terminal, with each mapping's printer and template, untracked and
            // with lazy loading off, so the loaded graph can be used after the context is
            // disposed.
            if (CalmeVia.Global.Settings.ThisTerminal == null)
                return null;
            int terminalId = CalmeVia.Global.Settings.ThisTerminal.Id;
            using (var db = new EvvaTra.Domain.DataContext())
            {
                db.Configuration.LazyLoadingEnabled = false;
                return db.PrintJobsList
                    .Include(x => x.PrintJobMapings.Select(m => m.Printer))
                    .Include(x => x.PrintJobMapings.Select(m => m.PrintTemplate))
                    .Where(x => x.Terminals.Any(t => t.Id == terminalId))
                    .OrderBy(x => x.Id)
                    .AsNoTracking()
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Fills in missing local modifier texts before printing. Text that is already set, even if
        /// empty, is kept.
        /// </summary>
        private void FinalizeOrdersToPrint(List<Order> OrdersToPrint)
        {
            if (OrdersToPrint == null) return;

            foreach (Order o in OrdersToPrint)
            {
                if (o.OrderModifiers != null)
                {
                    foreach (OrderModifier om in o.OrderModifiers)
                    {
                        FinalizeOrderModifierToPrint(om);
                    }
                }
            }
        }

        /// <summary>
        /// A null local text is filled from the modifier group item's AlternateName, and the same
        /// runs for every child modifier at any depth.
        /// </summary>
        private void FinalizeOrderModifierToPrint(OrderModifier orderModifier)
        {
            if (orderModifier != null)
            {
                if (orderModifier.OrderModifierLocalText == null)
                {
                    ModifierGroupItem ModifierGroupItem = db.ModifierGroupItemsList.FirstOrDefault(x => x.Id == orderModifier.ModifierGroupItemId);
                    if (ModifierGroupItem != null)
                    {
                        orderModifier.OrderModifierLocalText = ModifierGroupItem.AlternateName;
                    }
                }

                if (orderModifier.ChildOrdereModifiers != null && orderModifier.ChildOrdereModifiers.Count > 0)
                {
                    foreach (OrderModifier cpm in orderModifier.ChildOrdereModifiers)
                    {
                        FinalizeOrderModifierToPrint(cpm);
                    }
                }
            }

        }

        /// <summary>
        /// Settling needs every order to meet its minimum modifiers. The first order that does not
        /// is selected and shown. A canceled delivery ticket with a positive total is refused.
        /// </summary>
        private void BtnSettle_Click(object sender, RoutedEventArgs e)
        {
            string message = "";
            foreach (Order o in TicketViewModel.TicketModel.Orders)
            {
                if (!actionTickets.IsMinimumModified(o, ref message))
                {
                    TicketViewModel.SelectedOrder1 = o;
                    TicketViewModel.RefreshScreen();
                    CalmeVia.Common.ExMessageBox.Show("Ticket is not fully modified!\nAdd minimum modifiers from each modifier groups and try again..." + (string.IsNullOrEmpty(message) ? "" : string.Concat("\nDetail: ", message)));
                    return;
                }
            }

            if (TicketViewModel.TicketModel.TicketDeliveryState == enTicketDeliveryState.Canceled && TicketViewModel.TicketModel.TotalAmount > 0)
            {
                CalmeVia.Common.MyMessageBox.MyStopMessage("Viod all orders before settle!!!\nNot allowed to settle cancelled ticket with value!", "");
                return;
            }

            settleWindow = new SettleWindow(TicketViewModel);
            settleWindow.Owner = CalmeVia.Global.Windows.shellWindow;
            // The ticket closes only when the settle window returns true and nothing is left to
            // pay. A remaining 0.50 keeps the screen open.
            if (settleWindow.ShowDialog() == true && TicketViewModel.TicketModel.RemainingAmount == 0)
            {
                CloseTicket();
            }

        }

        /// <summary>
        /// The missing-printer message does not stop the method. Printing is still attempted, and
        /// any failure is shown in a message box instead of thrown.
        /// </summary>
        private void PrintReceiptToBeDelete(List<Order> OrdersToPrint)
        {
            if (CalmeVia.Global.Settings.ThisTerminal_ReceiptPrinter == null || CalmeVia.Global.Settings.ThisTerminal_PrintTemplate == null)
            {
                CalmeVia.Common.ExMessageBox.Show("Receipt printer not configured!");
            }

            try
            {
                // Payment modes and the ticket type are filled in from the global cached lists
                // before the receipt is printed.
                if (TicketViewModel.TicketModel.Payments != null && TicketViewModel.TicketModel.Payments.Count > 0)
                    foreach (Payment pmt in TicketViewModel.TicketModel.Payments)
                    {
                        if (pmt.PaymentModeId > 0 && pmt.PaymentMode == null)
                            pmt.PaymentMode = CalmeVia.Global.Data.PaymentModeList.FirstOrDefault(x => x.Id == pmt.PaymentModeId);
                    }

                if (TicketViewModel.TicketModel.TicketTypeId > 0 && TicketViewModel.TicketModel.TicketType == null)
                    TicketViewModel.TicketModel.TicketType = CalmeVia.Global.Data.TicketTypeList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.TicketTypeId);

                TicketViewModel.TicketModel.OrderSourceName = db.OrderSourcesList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.OrderSourceId).Name;
                pp.PrintReceipt(TicketViewModel.TicketModel, CalmeVia.Global.Settings.ThisTerminal_ReceiptPrinter, CalmeVia.Global.Settings.ThisTerminal_PrintTemplate, OrdersToPrint, null);
            }
            catch (Exception ex)
            {
                CalmeVia.Common.ExMessageBox.Show("Failed to print receipt:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the item search as a modal window. A chosen item comes back through
        /// OnSelectItemBySearch.
        /// </summary>
        private void BtnSearchItem_Click(object sender, RoutedEventArgs e)
        {
            SearchItemWindow winSearchItem = new SearchItemWindow(OnSelectItemBySearch) { Owner = CalmeVia.Global.Windows.shellWindow };
            winSearchItem.ShowDialog();
        }

        /// <summary>
        /// Uses the lowest-Id screen item for this menu item within the current screen menu. If
        /// there is none, a new unsaved ScreenMenuItem with Id 0 and an empty portion list carries
        /// the menu item id into AddOrder. With ScreenMenu null, the filter uses 0.
        /// </summary>
        private void OnSelectItemBySearch(MenuItem SelectedItem)
        {
            if (SelectedItem != null)
            {
                int menuId = this.ScreenMenu?.Id ?? 0;

                var screenItem = db.ScreenMenuItemsList
                                   .Where(x => x.MenuItemId == SelectedItem.Id && x.ScreenMenuCategory.ScreenMenuId == menuId)
                                   .OrderBy(x => x.Id)
                                   .FirstOrDefault();

                if (screenItem == null)
                {
                    screenItem = new ScreenMenuItem
                    {
                        Id = 0,
                        MenuItemId = SelectedItem.Id,
                        screenMenuItemPortions = new List<ScreenMenuItemPortion>()
                    };
                }

                // The found or new screen item goes through the same checks and portion choice as
                // a tile tap, but the keypad quantity is not reset afterwards.
                AddOrder(screenItem);
            }
        }
    }
}
