/*
 * Backs the ticket screen of a point-of-sale view. It holds the current Ticket and exposes its
 * order lines, payments, total labels and button visibilities for WPF data binding, and it carries
 * out the order-level actions chosen by the action buttons. Each action edits TicketModel in
 * memory and then calls RefreshScreen: quantity changes, cancel, void and cancel-void,
 * compliments, customer attach and detach, reopen and print. RefreshScreen rebuilds OrdersList and
 * PaymentList, recalculates totals through ActionTickets and raises change notifications.
 * SelectedOrdersList1, with SelectedOrder1 as a fallback, decides which lines an action touches
 * and which buttons AdjustOrderActionButtionsVisibility shows. Lookups of menu portions, modifier
 * groups, payment modes, clients and stored tickets all go through one DataContext field, and
 * PrintReceipt uses that same field to save the printed flag.
 */
using CalmeVia.Common;
using CalmeVia.CompModule;
using CalmeVia.CustomerModule;
using CalmeVia.Global;
using EvvaTra;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Objects;
using EvvaTra.MyEnums;
using EvvaTra.Printing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Every settable property raises OnPropertyChanged from ViewModelBase so bindings re-read it.
    /// Most members read TicketModel directly, so a ticket has to be assigned before actions run or
    /// OrdersList is read.
    /// </summary>
    public class TicketViewModel : ViewModelBase
    {
        /// <summary>
        /// Stored from the constructor argument. The constructor reads only its EntityLayoutType,
        /// to decide the table-service buttons.
        /// </summary>
        private EntityLayout EntityLayoutWhichCreatedThisTicket;

        /// <summary>
        /// Printer helper. PrintReceipt hands it the ticket, the terminal's receipt printer and
        /// template, the lines to print and the client.
        /// </summary>
        private PrintJobProcessor pp = new PrintJobProcessor();
        /// <summary>
        /// One DataContext per view model, created with it. Every database lookup in this class
        /// goes through it, and so does the SaveChanges call that PrintReceipt makes after setting
        /// IsPrinted.
        /// </summary>
        private DataContext db = new DataContext();

        public OrderPanelControl TicketOrderPanel { get; set; }
        /// <summary>
        /// ModifyOrder loads an order's modifier choices into this control and then shows the outer
        /// modify panel.
        /// </summary>
        public ModifierControl OrderModifierControl { get; set; }
        /// <summary>
        /// ModifyModifier loads the modifiers of a single OrderModifier into this control, which
        /// sits on the inner panel.
        /// </summary>
        public ModifierControl ModifierItemModifierControl { get; set; }

        /// <summary>
        /// Separate from the OrderModifierControl property. CloseModificationPanel calls
        /// EnableDisableCloseButton on it when the inner panel closes, and skips the call while it
        /// is null.
        /// </summary>
        public ModifierControl OrderModifierCtrl;

        /// <summary>
        /// Callback that closes the ticket screen. CloseOrderScreen invokes it with true and two
        /// nulls, and nothing happens while it is unset.
        /// </summary>
        public Action<bool, Ticket, object> CloseTicketAction;

        /// <summary>
        /// The constructor wires three of these commands, to CloseModificationPanel,
        /// OnActionButtonClick and OnChildModifyButtonClick. Each handler receives the command
        /// parameter as an object.
        /// </summary>
        public ICommand CloseModificationCommand { get; set; }
        public ICommand ActionButtonCommand { get; set; }
        public ICommand SettleTicketCommand { get; set; }
        public ICommand ModifyOrderModifierCommand { get; set; }

        /// <summary>
        /// Invoked after every assignment to OrdersList. RefreshScreen makes that assignment on
        /// each refresh, so subscribers run after any change to the order lines.
        /// </summary>
        public Action EventOnAddOrder;

        #region Properties
        private Ticket _TicketModel;
        /// <summary>
        /// Assigning a ticket runs RefreshScreen at once. That method reads Orders, Payments,
        /// OrderSourceId and TicketCompliments of the new value, so the assigned ticket needs those
        /// collections present.
        /// </summary>
        public Ticket TicketModel
        {
            get { return _TicketModel; }
            set
            {
                _TicketModel = value;
                RefreshScreen();
            }
        }

        private Order _SelectedOrder;
        /// <summary>
        /// The single selected line. Cancel, Void and CancelVoid wrap it in a one-item list when
        /// SelectedOrdersList1 is null, and CancelComp reads it directly.
        /// </summary>
        public Order SelectedOrder1
        {
            get { return _SelectedOrder; }
            set
            {
                _SelectedOrder = value;
                OnPropertyChanged("SelectedOrder1");
            }
        }

        private ObservableCollection<Order> _SelectedOrdersList;
        /// <summary>
        /// The current multi-selection. Most actions work on it,
        /// AdjustOrderActionButtionsVisibility branches on its count, and a completed void sets it
        /// back to null.
        /// </summary>
        public ObservableCollection<Order> SelectedOrdersList1
        {
            get { return _SelectedOrdersList; }
            set
            {
                _SelectedOrdersList = value;
                OnPropertyChanged("SelectedOrdersList1");
            }
        }

        private ObservableCollection<Order> _OrdersList;
        public ObservableCollection<Order> OrdersList
        {
            // Every read passes the backing collection through OptimizeOrderList, which fills each
            // line's OrderTag captions for compliments and modifiers before the view shows them. A
            // list that was never set is replaced by an empty one first.
            get
            {
                if (_OrdersList == null)
                {
                    _OrdersList = new ObservableCollection<Order>();
                }

                return OptimizeOrderList(_OrdersList);
            }
            // RefreshScreen assigns a new collection here, sorted by descending Id. The setter
            // raises the change and then notifies EventOnAddOrder, in that order.
            set
            {
                _OrdersList = value;
                OnPropertyChanged("OrdersList");

                if (EventOnAddOrder != null)
                {
                    EventOnAddOrder.Invoke();
                }
            }
        }
        private ObservableCollection<Payment> _PaymentList;
        public ObservableCollection<Payment> PaymentList
        {
            // Created empty on first read, so bindings never see null. RefreshScreen replaces it
            // on every refresh with a copy of TicketModel.Payments.
            get
            {
                if (_PaymentList == null)
                {
                    _PaymentList = new ObservableCollection<Payment>();
                }
                return _PaymentList;
            }
            set
            {
                _PaymentList = value;
                OnPropertyChanged("PaymentList");
            }
        }
        #endregion

        #region  Instnaces
        /// <summary>
        /// Shared domain helper. This class uses it to calculate totals, to test minimum and full
        /// modifier choices, and to split and merge order lines.
        /// </summary>
        public ActionTickets ActionTickets = new ActionTickets();

        #endregion
        #region ActionbuttonVisibility
        /// <summary>
        /// Backing fields for button and panel visibility, all starting Collapsed. The matching
        /// public properties further down raise PropertyChanged when set. The constructor writes
        /// the change-table and add-ticket fields directly, before any binding reads them.
        /// </summary>
        private Visibility _ActionButtonVoidVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonCancelVoidVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonNewOrderVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonSubmittedOrderVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonSubmittedOrdersVisibility = Visibility.Collapsed;
        private Visibility _ModifyPanelVisibility = Visibility.Collapsed;

        private Visibility _ModifyItemModifyPanelVisibility = Visibility.Collapsed;


        /// <summary>
        /// RefreshScreen shows this panel only when the tendered payments exceed the ticket total,
        /// and collapses it otherwise.
        /// </summary>
        private Visibility _ReturnAmountPanelVisibility = Visibility.Collapsed;

        private Visibility _ActionButtonCancelCompVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonClearCompVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonChangeTableVisibility = Visibility.Collapsed;
        private Visibility _ActionButtonAddTicketVisibility = Visibility.Collapsed;

        #endregion

        /// <summary>
        /// A table-service layout shows the change-table and add-ticket buttons, and any other
        /// layout type collapses them. A null layout leaves the Collapsed defaults in place.
        /// </summary>
        public TicketViewModel(EntityLayout entityLayout)
        {
            EntityLayoutWhichCreatedThisTicket = entityLayout;

            CloseModificationCommand = new ActionCommand(CloseModificationPanel);
            ActionButtonCommand = new ActionCommand(OnActionButtonClick);
            ModifyOrderModifierCommand = new ActionCommand(OnChildModifyButtonClick);

            if (entityLayout != null)
            {
                if (entityLayout.EntityLayoutType == enEntityLayoutType.TableService)
                {
                    _ActionButtonChangeTableVisibility = Visibility.Visible;
                    _ActionButtonAddTicketVisibility = Visibility.Visible;
                }
                else
                {
                    _ActionButtonChangeTableVisibility = Visibility.Collapsed;
                    _ActionButtonAddTicketVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Applies comp to the ticket's eligible lines, cheapest first, within the compliment's
        /// ticket-wide ceilings on quantity and amount. Each application is stored as a
        /// TicketCompliment keyed by the line's LocalId. The method returns quietly for a null
        /// comp, a missing eligible group or a group without portions. Example with Percentage 10,
        /// Amount 0, MaximumAmount 5 and MaximumQtyInTicket 3, on lines priced 20 (qty 2) and 30
        /// (qty 2): the first line gets 2 per unit × 2 = 4, which leaves 1 unit and 1.00. The
        /// second line is cut to 1 unit at 3, then capped to 1.00.
        /// </summary>
        public void ApplyCompliment(Compliment comp)
        {
            if (comp == null)
            {
                return;
            }

            // The eligible group is reloaded from the database by id on every call, so the
            // caller's comp does not need it filled in.
            comp.EligibleItemGroup = db.EligibleItemGroupsList.FirstOrDefault(x => x.Id == comp.EligibleItemGroupId);

            if (comp.EligibleItemGroup == null)
            {
                return;
            }

            if (comp.EligibleItemGroup.MenuItemPortions == null || comp.EligibleItemGroup.MenuItemPortions.Count < 1)
            {
                return;
            }

            List<Order> OrderList = null;

            // With MustSelectItem only the selected lines are candidates; otherwise every line on
            // the ticket is. A null selection ends the call before anything is applied.
            if (comp.MustSelectItem == true)
            {
                if (SelectedOrdersList1 == null)
                {
                    return;
                }

                OrderList = new List<Order>();
                OrderList.AddRange(SelectedOrdersList1);
            }
            else
            {
                OrderList = OrdersList.ToList();
            }

            // Portion ids come from all ticket lines, not only the candidates. The Where on the
            // next statement narrows them back to OrderList.
            List<int> EligibleOrderPortionIds  // This is the exact match condition OR you can apply some condition to match 
                     = OrdersList.Select(s1 => s1.MenuItemPortionId).ToList()
                     .Intersect(comp.EligibleItemGroup.MenuItemPortions.Select(s2 => s2.Id).ToList()).ToList();

            // itms is a deferred query. Any and the OrderBy in the loop each evaluate it again
            // against OrderList.
            var itms = OrderList.Where(x => EligibleOrderPortionIds.Contains(x.MenuItemPortionId));

            //manager authorization
            if (itms.Any() && comp.NeedManagerApproval == true && Settings.IsMasterLogged==false)
            {

                // Approval is asked only when at least one line qualifies, the compliment needs a
                // manager and the master user is not logged in. A refusal abandons the whole
                // application, not just one line.
                if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "AllowComps", true))
                {
                    MyMessageBox.MyStopMessage("Sorry " + Settings.ThisUser.Name + ".\nYou are not authorized!!!", "");
                    return;
                }
                    
            }

            // Totals already recorded for this same compliment on the ticket. Repeated
            // applications therefore share one MaximumQtyInTicket and MaximumAmount budget instead
            // of starting fresh.
            int appliedQty = TicketModel.TicketCompliments.Where(x => x.ComplimentId == comp.Id).Sum(x => x.AppliedQty);
            decimal appliedAmt = TicketModel.TicketCompliments.Where(x => x.ComplimentId == comp.Id).Sum(x => x.AppliedAmount);
            // remainingAmt starts at what is left of MaximumAmount after the amounts already
            // applied by this comp on this ticket.
            decimal remainingAmt = comp.MaximumAmount - appliedAmt;
            // The same budget counted in units. Once either remainder reaches zero or below, the
            // loop stops before it touches any further line.
            int remainingQty = comp.MaximumQtyInTicket - appliedQty;

            decimal impactAmt = 0;
            int itemQty = 0;

            // Sorting by Price spends the budget on the cheapest eligible lines first.
            foreach (var order in itms.OrderBy(x => x.Price))
            {
                if (remainingQty <= 0)
                {
                    break;
                }
                if (remainingAmt <= 0)
                {
                    break;
                }

                // The line quantity is converted to a whole count. The block below then cuts it to
                // the units the budget still allows.
                itemQty = Convert.ToInt16(order.Quantity);

                // A positive fixed Amount overrides Percentage. The percentage gives a value per
                // unit; for example, price 12.50 at 20 percent gives 2.50.
                if (comp.Amount > 0)
                {
                    impactAmt = comp.Amount;
                }
                else
                {
                    impactAmt = order.Price * comp.Percentage / 100;
                }

                if (remainingQty < itemQty)
                {
                    itemQty = remainingQty;
                }

                // Per-unit value times the units covered; for example, 2.50 × 3 = 7.50, before the
                // amount cap.
                impactAmt = impactAmt * itemQty;

                // The amount for the whole quantity is capped by what is left of MaximumAmount.
                if (remainingAmt < impactAmt)
                {
                    impactAmt = remainingAmt;
                }

                // The record ties the compliment to the line by LocalId. CancelComp,
                // CancelSelectedOrders, OptimizeOrderList and the visibility logic all find it
                // that way.
                TicketCompliment tc = new TicketCompliment
                {
                    OrderLocalId = order.LocalId,
                    ComplimentId = comp.Id,
                    AppliedQty = itemQty,
                    AppliedAmount = impactAmt
                };

                // A line that already holds this compliment is not given a second record. The
                // remainders below are still recomputed, from the records actually stored.
                if (TicketModel.TicketCompliments.FirstOrDefault(x => x.OrderLocalId == order.LocalId && x.ComplimentId == comp.Id) == null)
                {
                    TicketModel.TicketCompliments.Add(tc);
                }

                // The remainders are rebuilt from the stored records instead of being reduced by
                // impactAmt, so they match exactly what the ticket now holds.
                appliedAmt = TicketModel.TicketCompliments.Where(x => x.ComplimentId == comp.Id).Sum(x => x.AppliedAmount);
                appliedQty = TicketModel.TicketCompliments.Where(x => x.ComplimentId == comp.Id).Sum(x => x.AppliedQty);

                remainingAmt = comp.MaximumAmount - appliedAmt;
                remainingQty = comp.MaximumQtyInTicket - appliedQty;
            }

            RefreshScreen();

        }
        private void OnChildModifyButtonClick(object obj)
        {
            // The command parameter is the OrderModifier whose own modifiers are edited. The inner
            // panel opens for it every time, because MustShowControl is true and auto-close is
            // off.
            OrderModifier modifierToModify = (OrderModifier)obj;

            if (modifierToModify != null)
            {
                ModifyModifier(modifierToModify.Order, modifierToModify, true, false);
            }
        }

        private void OnActionButtonClick(object obj)
        {
            // Dispatches on the text of the command parameter. A string that matches no case falls
            // through the switch and does nothing.
            String ButtonName = obj.ToString();

            switch (ButtonName)
            {
                case "Add":
                    // Add and Deduct change only the first selected line, by one unit.
                    ChangeSelectedOrdersQuantity(1);
                    break;
                case "Deduct":
                    ChangeSelectedOrdersQuantity(-1);
                    break;
                case "Cancel":
                    CancelSelectedOrders();
                    break;
                case "Modify":
                    // Modify needs at most one selected line. With none selected, ModifyOrder
                    // receives null and only collapses the panels.
                    if (SelectedOrdersList1 != null && SelectedOrdersList1.Count > 1)
                    {
                        MyMessageBox.MyStopMessage("Select single order to modify!", "");
                        break;
                    }
                    ModifyOrder(SelectedOrdersList1 == null ? null : SelectedOrdersList1.FirstOrDefault(), true, false);
                    break;
                case "Void":
                    VoidSelectedOrders();
                    break;
                case "CancelVoid":
                    CancelVoidSelectedOrder();
                    break;
                case "Compliment":
                    if (TicketModel == null)
                    {
                        break;
                    }

                    if (TicketModel.IsClosed == true)
                    {
                        MyMessageBox.MyStopMessage("Ticket is closed!", "");
                        break;
                    }

                    // The compliment window opens only when compliments are loaded. Button
                    // visibility is recalculated after the dialog closes, so the comp buttons
                    // match the records present afterwards.
                    if (StaticData.compliments.Count > 0)
                    {
                        ComplimentWindow compWindow = new ComplimentWindow(this);
                        compWindow.ShowDialog();
                        AdjustOrderActionButtionsVisibility();
                    }
                    break;
                case "CancelComp":
                    if (TicketModel == null)
                    {
                        break;
                    }

                    if (TicketModel.IsClosed == true)
                    {
                        MyMessageBox.MyStopMessage("Ticket is closed!", "");
                        break;
                    }

                    if (TicketModel.TicketCompliments == null)
                    {
                        break;
                    }

                    // Removes every compliment record of SelectedOrder1's line. ToList takes a
                    // copy first, so removing from TicketCompliments inside the loop does not
                    // disturb the enumeration.
                    foreach (var tc in TicketModel.TicketCompliments.Where(x => x.OrderLocalId == SelectedOrder1.LocalId).ToList())
                    {
                        TicketModel.TicketCompliments.Remove(tc);
                    }
                    AdjustOrderActionButtionsVisibility();
                    RefreshScreen();
                    break;
                case "ClearComp":
                    if (TicketModel == null)
                    {
                        break;
                    }

                    if (TicketModel.IsClosed == true)
                    {
                        MyMessageBox.MyStopMessage("Ticket is closed!", "");
                        break;
                    }

                    if (TicketModel.TicketCompliments == null)
                    {
                        break;
                    }

                    // Clears every compliment record on the ticket, whatever is selected.
                    TicketModel.TicketCompliments.Clear();
                    AdjustOrderActionButtionsVisibility();
                    RefreshScreen();
                    break;
                case "Customer":
                    OpenCustomerCenter();
                    break;
                case "DetachCustomer":
                    if (TicketModel == null)
                    {
                        break;
                    }

                    // Both the navigation value and the id are cleared, so the client lookup in
                    // PrintReceipt, which needs ClientId > 0, finds no client.
                    TicketModel.Client = null;
                    TicketModel.ClientId = null;
                    RefreshScreen();

                    break;
                case "ReOpenTicket":
                    ReOpenCurrentTicket();
                    break;

                case "PrintBill":
                    // Printing requires at least one order and a ticket in the Submitted state;
                    // otherwise the bill is not printed.
                    if (TicketModel != null && TicketModel.Orders.Count > 0)
                    {
                        // Only a Submitted ticket with at least one order is printed.
                        // PrintReceipt(null) then prints every line that is not voided.
                        if (TicketModel.TicketStates != enTicketState.Submitted)
                        {
                            MyMessageBox.MyStopMessage("Ticket is not submitted!\nClose/Submit the ticket before print bill...", "");
                            break;
                        }

                        PrintReceipt(null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Prints the receipt for TicketModel, then marks the stored ticket as printed. Values that
        /// have only an id are filled in first: payment modes and ticket type from the Data lists,
        /// and the order source name from the stored ticket. OrdersToPrint defaults to every line,
        /// and voided lines are dropped before printing.
        /// </summary>
        public void PrintReceipt(List<Order> OrdersToPrint = null)
        {

            if (Settings.ThisTerminal_ReceiptPrinter == null || Settings.ThisTerminal_PrintTemplate == null)
            {
                ExMessageBox.Show("Receipt printer not configured!");
            }

            try
            {
                if (TicketModel.Payments != null && TicketModel.Payments.Count > 0)
                {
                    foreach (Payment pmt in TicketModel.Payments)
                    {
                        // Only payments that carry a mode id but no loaded PaymentMode are filled
                        // in; payments that already have a mode keep it.
                        if (pmt.PaymentModeId > 0 && pmt.PaymentMode == null)
                        {
                            pmt.PaymentMode = Data.PaymentModeList.FirstOrDefault(x => x.Id == pmt.PaymentModeId);
                        }
                    }
                }

                if (TicketModel.TicketTypeId > 0 && TicketModel.TicketType == null)
                {
                    TicketModel.TicketType = Data.TicketTypeList.FirstOrDefault(x => x.Id == TicketModel.TicketTypeId);
                }

                // The stored ticket supplies OrderSourceName. When the ticket is not in the
                // database the in-memory name is kept, and a null or empty name becomes an empty
                // string.
                Ticket tckt = db.TicketsList.FirstOrDefault(x => x.Id == TicketModel.Id);

                if (tckt != null)
                {
                    TicketModel.OrderSourceName = tckt.OrderSourceName;
                }

                if (string.IsNullOrEmpty(TicketModel.OrderSourceName))
                {
                    TicketModel.OrderSourceName = "";
                }

                if (OrdersToPrint == null)
                {
                    OrdersToPrint = TicketModel.Orders.ToList();
                }

                if (OrdersToPrint != null)
                {
                    // Lines whose sub-state is Void are never printed, whether or not the caller
                    // passed a list.
                    OrdersToPrint = OrdersToPrint.Where(x => x.OrderSubStates != enOrderSubState.Void).ToList();
                }


                // The inner try reports a print failure and carries on, so the stored ticket is
                // still looked up and marked IsPrinted afterwards. The outer try covers the
                // lookups before printing and the save.
                try
                {
                    Client cl = null;

                    // The client is loaded only when ClientId is above zero; otherwise null is
                    // passed to the printer.
                    if (TicketModel.ClientId > 0)
                    {
                        cl = db.ClientsList.FirstOrDefault(x => x.Id == TicketModel.ClientId);
                    }

                    pp.PrintReceipt(TicketModel, Settings.ThisTerminal_ReceiptPrinter, Settings.ThisTerminal_PrintTemplate, OrdersToPrint, cl);

                }
                catch (Exception exp)
                {
                    ExMessageBox.Show("Failed to print receipt:\n" + exp.Message);
                }

                // Sets the flag on the database copy, not on TicketModel, and saves at once.
                Ticket dbTicket = db.TicketsList.FirstOrDefault(x => x.Id == TicketModel.Id);

                if (dbTicket != null)
                {
                    dbTicket.IsPrinted = true;
                    db.SaveChanges();

                }

            }
            catch (Exception exp)
            {
                ExMessageBox.Show("Failed to print receipt:\n" + exp.Message);
            }
        }

        private void ReOpenCurrentTicket()
        {
            // The checks run in a fixed order: ticket present, ticket closed, latest business date
            // still open, ticket from the current date, user authorized. The first check that
            // fails shows its message and ends the method.
            if (TicketModel == null)
            {
                MyMessageBox.MyStopMessage("Invalid ticket to reopen!!!", "");
                return;
            }

            if (TicketModel.IsClosed == false)
            {
                MyMessageBox.MyStopMessage("Ticket is already opened!!!", "");
                return;
            }

            // Takes the latest business date by DOB. Reopening is refused while that day is
            // closed.
            var bdate = db.BusinessDatesList.OrderByDescending(x => x.DOB).FirstOrDefault();

            if (bdate.IsClosed == true)
            {
                MyMessageBox.MyStopMessage("Not allowed to open old tickets!\nCurrent DOB : 'Not Opened'\nTicket DOB : '" + TicketModel.DOB.ToShortDateString() + "'", "");
                return;
            }

            // Only tickets from the current business date in Settings.DOB can be reopened.
            if (TicketModel.DOB != Settings.DOB)
            {
                MyMessageBox.MyStopMessage("Not allowed to open old tickets!\nCurrent DOB : '" + Settings.DOB.ToShortDateString() + "'\nTicket DOB : '" + TicketModel.DOB.ToShortDateString() + "'", "");
                return;
            }

            if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "ReOpenTicket", true))
            {
                MyMessageBox.MyStopMessage("Not Authorized to re open ticket", "");
                return;
            }

            // Changes only the in-memory flag; this method makes no SaveChanges call.
            TicketModel.IsClosed = false;
            RefreshScreen();
        }

        private void OpenCustomerCenter()
        {
            // Opens the customer picker as a modal dialog owned by the shell window. The picker
            // reports its choice through AttachCustomerToTicket.
            CustomerPickerWindow customerPicker = new CustomerPickerWindow(AttachCustomerToTicket,false);
            customerPicker.Owner = Global.Windows.shellWindow;
            customerPicker.ShowDialog();
        }

        private void AttachCustomerToTicket(Client client)
        {
            // A null client, or no ticket, leaves the ticket unchanged. Otherwise both Client and
            // ClientId are set before the screen refreshes.
            if (TicketModel != null && client != null)
            {
                TicketModel.Client = client;
                TicketModel.ClientId = client.Id;

                RefreshScreen();
            }
        }

        public void CloseModificationPanel(Object obj)
        {
            // "ModifierItemModifier" closes the inner panel and returns to the outer one.
            // "OrderModifier" hides both. Hidden keeps the panels' layout space, unlike the
            // Collapsed state that the other methods use.
            if (obj.ToString() == "ModifierItemModifier")
            {
                ModifyItemModifyPanelVisibility = Visibility.Hidden;
                ModifyPanelVisibility = Visibility.Visible;

                if (OrderModifierCtrl != null)
                {
                    OrderModifierCtrl.EnableDisableCloseButton();
                }
            }
            else if (obj.ToString() == "OrderModifier")
            {
                ModifyPanelVisibility = Visibility.Hidden;
                ModifyItemModifyPanelVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Each visibility property stores the value and raises PropertyChanged under its own name,
        /// so any code that sets one updates the bound button or panel.
        /// </summary>
        public Visibility ActionButtonVoidVisibility { get { return _ActionButtonVoidVisibility; } set { _ActionButtonVoidVisibility = value; OnPropertyChanged("ActionButtonVoidVisibility"); } }
        public Visibility ActionButtonCancelVoidVisibility { get { return _ActionButtonCancelVoidVisibility; } set { _ActionButtonCancelVoidVisibility = value; OnPropertyChanged("ActionButtonCancelVoidVisibility"); } }

        public Visibility ActionButtonNewOrderVisibility { get { return _ActionButtonNewOrderVisibility; } set { _ActionButtonNewOrderVisibility = value; OnPropertyChanged("ActionButtonNewOrderVisibility"); } }
        public Visibility ActionButtonSubmittedOrderVisibility { get { return _ActionButtonSubmittedOrderVisibility; } set { _ActionButtonSubmittedOrderVisibility = value; OnPropertyChanged("ActionButtonSubmittedOrderVisibility"); } }
        public Visibility ActionButtonSubmittedOrdersVisibility { get { return _ActionButtonSubmittedOrdersVisibility; } set { _ActionButtonSubmittedOrdersVisibility = value; OnPropertyChanged("ActionButtonSubmittedOrdersVisibility"); } }
        public Visibility ModifyPanelVisibility { get { return _ModifyPanelVisibility; } set { _ModifyPanelVisibility = value; OnPropertyChanged("ModifyPanelVisibility"); } }

        public Visibility ModifyItemModifyPanelVisibility { get { return _ModifyItemModifyPanelVisibility; } set { _ModifyItemModifyPanelVisibility = value; OnPropertyChanged("ModifyItemModifyPanelVisibility"); } }

        /// <summary>
        /// Unlike the other visibility fields this one has no initializer, so it starts at
        /// default(Visibility), which is Visible.
        /// </summary>
        private Visibility _OrderSourcePanelVisibility;
        public Visibility OrderSourcePanelVisibility
        {
            get
            {
                return _OrderSourcePanelVisibility;
            }

            set
            {
                _OrderSourcePanelVisibility = value;
                OnPropertyChanged("OrderSourcePanelVisibility");
            }
        }

        public Visibility ReturnAmountPanelVisibility { get { return _ReturnAmountPanelVisibility; } set { _ReturnAmountPanelVisibility = value; OnPropertyChanged("ReturnAmountPanelVisibility"); } }

        public Visibility ActionButtonCancelCompVisibility { get { return _ActionButtonCancelCompVisibility; } set { _ActionButtonCancelCompVisibility = value; OnPropertyChanged("ActionButtonCancelCompVisibility"); } }
        public Visibility ActionButtonClearCompVisibility { get { return _ActionButtonClearCompVisibility; } set { _ActionButtonClearCompVisibility = value; OnPropertyChanged("ActionButtonClearCompVisibility"); } }

        public Visibility ActionButtonChangeTableVisibility { get { return _ActionButtonChangeTableVisibility; } set { _ActionButtonChangeTableVisibility = value; OnPropertyChanged("ActionButtonChangeTableVisibility"); } }
        public Visibility ActionButtonAddTicketVisibility { get { return _ActionButtonAddTicketVisibility; } set { _ActionButtonAddTicketVisibility = value; OnPropertyChanged("ActionButtonAddTicketVisibility"); } }

        #region Botton Texts
        /// <summary>
        /// Each caption getter reads Settings.IsLocalLanguage on every get, returning the
        /// Transilate result for the English word when it is set and the English word otherwise.
        /// The setter ignores its value and only raises PropertyChanged, so assigning anything
        /// makes the binding call the getter again.
        /// </summary>
        public string ActionButtonAddText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Add");
            }
                else
                {
                    return "Add";
                }
            }
            set { OnPropertyChanged("ActionButtonAddText"); }
        }
    
        public string ActionButtonDiductText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Diduct");
                }
                else
                {
                    return "Diduct";
                }

            }
            set { OnPropertyChanged("ActionButtonDiductText"); }
        }


        public string ActionButtonCancelText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Cancel");
                }
                else
                {
                    return "Cancel";
                }
            }
            set { OnPropertyChanged("ActionButtonCancelText"); }
        }
        
        public string ActionButtonModifyText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Modify");
                }
                else
                {
                    return "Modify";
                }

            }
            set { OnPropertyChanged("ActionButtonModifyText"); }
        }
    
        public string ActionButtonVoidText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Void");
                }
                else
                {
                    return "Void";
                }

            }
            set { OnPropertyChanged("ActionButtonVoidText"); }
        }
    
        /// <summary>
        /// Multi-word captions are passed to Transilate as whole phrases, not word by word.
        /// </summary>
        public string ActionButtonCancelVoidText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Cancel Void");
                }
                else
                {
                    return "Cancel Void";
                }
            }
            set { OnPropertyChanged("ActionButtonCancelVoidText"); }
        }
        
        public string ActionButtonMoveText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Move");
                }
                else
                {
                    return "Move";
                }

            }
            set { OnPropertyChanged("ActionButtonMoveText"); }
        }
        
        public string ActionButtonCompText
        {
            get
            {              
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Comp");
                    }
                else
                {
                    return "Comp";
                }
            }
            set { OnPropertyChanged("ActionButtonCompText"); }
        }
        
        public string ActionButtonCancelCompText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Cancel Comp");
                }
                else
                {
                    return "Cancel Comp";
                }
            }
            set { OnPropertyChanged("ActionButtonCancelCompText"); }
        }
        
        public string ActionButtonClearCompText
        {
            get
            {
                if (Settings.IsLocalLanguage)
                {
                    return Transilator.Transilate("Clear Comp");
                    }
                else
                {
                    return "Clear Comp";
                }
            }
            set { OnPropertyChanged("ActionButtonClearCompText"); }

        }
        #endregion
        /// <summary>
        /// Collapses both modify panels first, so a call that ends early still leaves them closed.
        /// Nothing more happens for a null order or a portion id not found in the database.
        /// </summary>
        public void ModifyOrder(Order order, bool MustShowControl = false, bool AutoCloseOnMinModified = true)
        {
            String strError = "";

            ModifyItemModifyPanelVisibility = Visibility.Collapsed;
            ModifyPanelVisibility = Visibility.Collapsed;

            if (order == null)
            {
                return;
            }

            MenuItemPortion menuItemPortion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == order.MenuItemPortionId);
            if (menuItemPortion == null)
            {
                return;
            }

            // A value in any of the nine modifier group slots means the portion takes modifiers. A
            // portion with all nine slots at zero never opens the panel.
            if (menuItemPortion.ModifierGroupId1 > 0 || menuItemPortion.ModifierGroupId2 > 0 || menuItemPortion.ModifierGroupId3 > 0 ||
                menuItemPortion.ModifierGroupId4 > 0 || menuItemPortion.ModifierGroupId5 > 0 || menuItemPortion.ModifierGroupId6 > 0 ||
                menuItemPortion.ModifierGroupId7 > 0 || menuItemPortion.ModifierGroupId8 > 0 || menuItemPortion.ModifierGroupId9 > 0)
            {
                // MustShowControl forces the panel open. Otherwise it opens only when
                // ActionTickets.IsMinimumModified reports the line as lacking its minimum choices.
                // strError receives the check's text but is not shown here.
                if (MustShowControl == true)
                {
                    OrderModifierControl.LoadModifiers(order, AutoCloseOnMinModified);
                    ModifyPanelVisibility = Visibility.Visible;
                }
                else
                {
                    if (!ActionTickets.IsMinimumModified(order, ref strError))
                    {
                        OrderModifierControl.LoadModifiers(order, AutoCloseOnMinModified);
                        ModifyPanelVisibility = Visibility.Visible;
                    }
                }
            }
        }

        public void ModifyModifier(Order order, OrderModifier orderModifier, bool MustShowControl = false, bool AutoCloseOnMinModified = true)
        {
            // Opens the inner panel for the modifiers of one OrderModifier, looked up by that
            // modifier's own MenuItemPortionId. When the panel opens, the outer order panel is
            // collapsed, so only one modify panel shows.
            ModifyItemModifyPanelVisibility = Visibility.Collapsed;

            MenuItemPortion menuItemPortion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == orderModifier.MenuItemPortionId);

            if (menuItemPortion == null)
            {
                return;
            }

            if (menuItemPortion.ModifierGroupId1 > 0 || menuItemPortion.ModifierGroupId2 > 0 || menuItemPortion.ModifierGroupId3 > 0 ||
                menuItemPortion.ModifierGroupId4 > 0 || menuItemPortion.ModifierGroupId5 > 0 || menuItemPortion.ModifierGroupId6 > 0 ||
                menuItemPortion.ModifierGroupId7 > 0 || menuItemPortion.ModifierGroupId8 > 0 || menuItemPortion.ModifierGroupId9 > 0)
            {
                if (MustShowControl == true)
                {
                    ModifierItemModifierControl.LoadModifiers(order, orderModifier,AutoCloseOnMinModified);
                    ModifyItemModifyPanelVisibility = Visibility.Visible;
                    ModifyPanelVisibility = Visibility.Collapsed;
                }
                else
                {
                    // Uses the IsMinimumModified overload that takes a single OrderModifier, with
                    // no error text.
                    if (!ActionTickets.IsMinimumModified(orderModifier))
                    {
                        ModifierItemModifierControl.LoadModifiers(order, orderModifier, AutoCloseOnMinModified);
                        ModifyItemModifyPanelVisibility = Visibility.Visible;
                        ModifyPanelVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public Boolean IsFullyModified(MenuItemPortion menuItemPortion, List<OrderModifier> orderModifiers)
        {
            // Reports whether orderModifiers meets every modifier group set on the portion. A null
            // portion counts as fully modified and returns true.
            if (menuItemPortion == null)
            {
                return true;
            }

            //1
            if (menuItemPortion.ModifierGroupId1 > 0)
            {
                // Each set slot is looked up in ModifierGroupsList and checked in slot order, 1 to
                // 9. The first group that is not fully modified returns false, so later groups are
                // not queried.
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId1).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //2
            if (menuItemPortion.ModifierGroupId2 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId2).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //3
            if (menuItemPortion.ModifierGroupId3 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId3).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //4
            if (menuItemPortion.ModifierGroupId4 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId4).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //5
            if (menuItemPortion.ModifierGroupId5 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId5).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //6
            if (menuItemPortion.ModifierGroupId6 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId6).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //7
            if (menuItemPortion.ModifierGroupId7 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId7).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //8
            if (menuItemPortion.ModifierGroupId8 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId8).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }

            //9
            if (menuItemPortion.ModifierGroupId9 > 0)
            {
                var grp = db.ModifierGroupsList.Where(x => x.Id == menuItemPortion.ModifierGroupId9).FirstOrDefault();

                if (!ActionTickets.IsSingleGroupFullyModified(grp, orderModifiers))
                {
                    return false;
                }
            }


            return true;
          
            
        }

        /// <summary>
        /// Resets every order action button and both modify panels to Collapsed, then turns on only
        /// the ones the current selection allows. Comp, ModifyOrder and the comp actions call it
        /// after changes.
        /// </summary>
        public void AdjustOrderActionButtionsVisibility()
        {
            ModifyPanelVisibility = Visibility.Collapsed;
            ModifyItemModifyPanelVisibility = Visibility.Collapsed;
            ActionButtonCancelVoidVisibility = Visibility.Collapsed;
            ActionButtonVoidVisibility = Visibility.Collapsed;
            ActionButtonCancelCompVisibility = Visibility.Collapsed;
            ActionButtonClearCompVisibility = Visibility.Collapsed;
            ActionButtonNewOrderVisibility = Visibility.Collapsed;
            ActionButtonSubmittedOrderVisibility = Visibility.Collapsed;
            ActionButtonSubmittedOrdersVisibility = Visibility.Collapsed;

            // A null selection leaves every button collapsed.
            if (SelectedOrdersList1 != null)
            {
                // With an empty selection only Clear Comp can appear, and only when some
                // compliment amount exists anywhere on the ticket.
                if (SelectedOrdersList1.Count == 0)
                {
                    if (TicketModel.TicketCompliments != null)
                    {
                        if (TicketModel.TicketCompliments.Sum(z => z.AppliedAmount) > 0)
                        {
                            ActionButtonClearCompVisibility = Visibility.Visible;
                        }
                    }
                }
                else if (SelectedOrdersList1.Count == 1)
                {
                    // One line selected: a Submitted line gets the submitted-order buttons, any
                    // other state gets the new-order buttons.
                    if (SelectedOrdersList1.FirstOrDefault().OrderStates == enOrderState.Submitted)
                    {
                        ActionButtonNewOrderVisibility = Visibility.Collapsed;
                        ActionButtonSubmittedOrderVisibility = Visibility.Visible;
                        ActionButtonSubmittedOrdersVisibility = Visibility.Visible;
                    }
                    else
                    {
                        ActionButtonNewOrderVisibility = Visibility.Visible;
                        ActionButtonSubmittedOrderVisibility = Visibility.Collapsed;
                        ActionButtonSubmittedOrdersVisibility = Visibility.Collapsed;
                    }

                    // A New line that lacks its minimum modifiers opens its modifier panel at once
                    // through ModifyOrder, which runs the same check again with default arguments.
                    if (SelectedOrdersList1.FirstOrDefault().OrderStates == enOrderState.New)
                    {
                        String strError = "";

                        if (!ActionTickets.IsMinimumModified(SelectedOrdersList1.FirstOrDefault(), ref strError))
                        {
                            ModifyOrder(SelectedOrdersList1.FirstOrDefault());
                        }
                    }

                    // A New line with sub-state Void offers Cancel Void, and a Submitted Normal
                    // line offers Void. Both override the new-order button chosen above.
                    if (SelectedOrdersList1.FirstOrDefault().OrderStates == enOrderState.New && SelectedOrdersList1.FirstOrDefault().OrderSubStates == enOrderSubState.Void)
                    {
                        ActionButtonNewOrderVisibility = Visibility.Collapsed;
                        ActionButtonCancelVoidVisibility = Visibility.Visible;
                    }

                    if (SelectedOrdersList1.FirstOrDefault().OrderStates == enOrderState.Submitted && SelectedOrdersList1.FirstOrDefault().OrderSubStates == enOrderSubState.Normal)
                    {
                        ActionButtonNewOrderVisibility = Visibility.Collapsed;
                        ActionButtonVoidVisibility = Visibility.Visible;
                    }

                    if (TicketModel.TicketCompliments != null)
                    {
                        // Cancel Comp appears when the selected line carries any compliment
                        // amount.
                        if (TicketModel.TicketCompliments.Where(x => x.OrderLocalId == SelectedOrdersList1.FirstOrDefault().LocalId).Sum(z => z.AppliedAmount) > 0)
                        {
                            ActionButtonCancelCompVisibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Several lines selected: Clear Comp appears when the selected lines carry
                    // compliment amounts. The submitted-orders buttons appear only when every
                    // selected line is Submitted; for example, 2 submitted out of 3 selected hides
                    // them.
                    if (TicketModel.TicketCompliments != null)
                    {
                        if (TicketModel.TicketCompliments.Where(x => SelectedOrdersList1.Select(y => y.LocalId).Contains(x.OrderLocalId)).Sum(z => z.AppliedAmount) > 0)
                        {
                            ActionButtonClearCompVisibility = Visibility.Visible;
                        }
                    }

                    if (SelectedOrdersList1.Count(x => x.OrderStates == enOrderState.Submitted) == SelectedOrdersList1.Count())
                    {
                        ActionButtonSubmittedOrdersVisibility = Visibility.Visible;
                    }
                    else
                    {
                        ActionButtonSubmittedOrdersVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// True when a compliment with an amount is applied to the line, keyed by its LocalId.
        /// </summary>
        private bool HasAppliedCompliment(Order order)
        {
            return TicketModel.TicketCompliments != null &&
                   TicketModel.TicketCompliments.Any(x => x.OrderLocalId == order.LocalId && x.AppliedAmount > 0);
        }

        private void ChangeSelectedOrdersQuantity(int Increase)
        {
            // Only the first selected line changes. A decrease that would leave fewer than one
            // unit is ignored; for example, quantity 1 minus 1 gives 0, and the method returns.
            if (SelectedOrdersList1 != null && SelectedOrdersList1.Count > 0)
            {
                if (Increase < 0 && SelectedOrdersList1.FirstOrDefault().Quantity + Increase < 1)
                {
                    return;
                }
                // A compliment keeps the quantity and amount it was applied with, so a comped line
                // is not lowered under it.
                if (Increase < 0 && HasAppliedCompliment(SelectedOrdersList1.FirstOrDefault()))
                {
                    MyMessageBox.MyStopMessage("This line has a compliment applied.\nCancel the compliment first to lower its quantity...", "");
                    return;
                }

                SelectedOrdersList1.FirstOrDefault().Quantity += Increase;

                RefreshScreen();
            }
        }

        /// <summary>
        /// Removes lines that are still New from the ticket, together with their compliment
        /// records. Authorization for CancelOrder is skipped when the master user is logged in.
        /// </summary>
        public void CancelSelectedOrders()
        {
            //authorization
            if (!Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "CancelOrder", true))
            {
                MyMessageBox.MyStopMessage("Sorry " + Settings.ThisUser.Name + ".\nYou are not authorized!!!", "");
                return;
            }

            // Falls back to the single selected line when no list selection exists.
            if (SelectedOrdersList1 == null && SelectedOrder1 != null)
            {
                SelectedOrdersList1 = new ObservableCollection<Order>(new List<Order>() { SelectedOrder1 });
            }

            if (SelectedOrdersList1 == null)
            {
                return;
            }

            // Only New lines with sub-state Normal can be cancelled. One other line in the
            // selection blocks the whole action.
            if (SelectedOrdersList1.Count(x => x.OrderStates != enOrderState.New || x.OrderSubStates != enOrderSubState.Normal) > 0)
            {
                MyMessageBox.MyStopMessage("Void is applicable for new orders only!\nSelect only new orders to apply void...", "");
                return;
            }

            // For one line with a whole quantity above one, the operator picks how many units to
            // cancel. An answer below 1 abandons, and fewer than the quantity trims the line; for
            // example, 5 with answer 2 leaves 3. An answer equal to the quantity or more removes
            // the whole line below. A fractional quantity such as 1.5 skips the prompt.
            if (SelectedOrdersList1.Count == 1)
            {
                var order = TicketModel.Orders.FirstOrDefault(x => x.Id == SelectedOrdersList1[0].Id);
                if (order != null && order.Quantity > 1 && order.Quantity == Math.Floor(order.Quantity))
                {
                    int voidQty = VoidQuantityWindow.Ask(order);
                    if (voidQty < 1)
                    {
                        return;
                    }
                    if (voidQty < order.Quantity)
                    {
                        if (HasAppliedCompliment(order))
                        {
                            MyMessageBox.MyStopMessage("This line has a compliment applied.\nCancel the compliment first to cancel part of it, or cancel the whole line...", "");
                            return;
                        }
                        order.Quantity -= voidQty;
                        ModifyPanelVisibility = Visibility.Collapsed;
                        ModifyItemModifyPanelVisibility = Visibility.Collapsed;
                        RefreshScreen();
                        return;
                    }
                }
            }

            // Lines are matched by Id in TicketModel.Orders and removed together with their
            // compliment records. Those records are keyed by LocalId and would otherwise refer to
            // a line that is gone.
            foreach (var selOrder in SelectedOrdersList1)
            {
                Order selectedOrder = TicketModel.Orders.FirstOrDefault(x => x.Id == selOrder.Id);

                if (selectedOrder != null)
                {
                    TicketModel.Orders.Remove(selectedOrder);

                    //compliment logic
                    if (TicketModel.TicketCompliments != null)
                    {
                        List<TicketCompliment> tcComps = TicketModel.TicketCompliments.Where(x => x.OrderLocalId == selectedOrder.LocalId).ToList();

                        if (tcComps.Any())
                        {
                            foreach (var tc in tcComps)
                            {
                                TicketModel.TicketCompliments.Remove(tc);
                            }
                        }
                    }
                }

            }

            ModifyPanelVisibility = Visibility.Collapsed;
            ModifyItemModifyPanelVisibility = Visibility.Collapsed;
            RefreshScreen();
        }

        /// <summary>
        /// Marks Submitted Normal lines as voided. Authorization for VoidOrder is skipped when the
        /// master user is logged in.
        /// </summary>
        private void VoidSelectedOrders()
        {
            //authorization
            if (!Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "VoidOrder", true))
            {
                MyMessageBox.MyStopMessage("Sorry " + Settings.ThisUser.Name + ".\nYou are not authorized!!!", "");
                return;
            }

            if (SelectedOrdersList1 == null && SelectedOrder1 != null)
            {
                SelectedOrdersList1 = new ObservableCollection<Order>(new List<Order>() { SelectedOrder1 });
            }

            if (SelectedOrdersList1 == null)
            {
                return;
            }

            if (SelectedOrdersList1.Count(x => x.OrderStates != enOrderState.Submitted || x.OrderSubStates != enOrderSubState.Normal) > 0)
            {
                MyMessageBox.MyStopMessage("Void is applicable for submitted orders only!\nSelect only submitted orders to apply void...", "");
                return;
            }

            // single line with quantity > 1 → ask qty
            if (SelectedOrdersList1.Count == 1)
            {
                // The prompt follows the same rules as in CancelSelectedOrders: an answer below 1
                // abandons, fewer than the quantity voids that part, and the full quantity or more
                // voids the whole line.
                var line = TicketModel.Orders.FirstOrDefault(x => x.Id == SelectedOrdersList1[0].Id);
                if (line != null && line.Quantity > 1 && line.Quantity == Math.Floor(line.Quantity))
                {
                    int voidQty = VoidQuantityWindow.Ask(line);
                    if (voidQty < 1)
                    {
                        return;
                    }
                    if (voidQty < line.Quantity)
                    {
                        // block quantity void if compliment applied to this line —
                        // partial-line void of a comped line corrupts TicketCompliment data
                        if (HasAppliedCompliment(line))
                        {
                            MyMessageBox.MyStopMessage("This line has a compliment applied.\nCancel the compliment first to void part of it, or void the whole line...", "");
                            return;
                        }
                        VoidPartOfLine(line, voidQty);
                        return;
                    }
                }
            }

            foreach (var selOrder in SelectedOrdersList1)
            {
                Order selectedOrder = TicketModel.Orders.FirstOrDefault(x => x.Id == selOrder.Id);

                if (selectedOrder != null)
                {
                    // A voided line stays on the ticket as New with sub-state Void. That is the
                    // state CancelVoidSelectedOrder looks for and the state PrintReceipt leaves
                    // out.
                    selectedOrder.OrderStates = enOrderState.New;
                    selectedOrder.OrderSubStates = enOrderSubState.Void;
                }

            }

            ModifyPanelVisibility = Visibility.Collapsed;
            ModifyItemModifyPanelVisibility = Visibility.Collapsed;
            ActionButtonVoidVisibility = Visibility.Collapsed;
            ActionButtonCancelVoidVisibility = Visibility.Visible;
            // The selection is cleared, so the next action starts from a fresh pick.
            SelectedOrdersList1 = null;
            OnPropertyChanged("SelectedOrdersList1");
            RefreshScreen();
        }

        private void VoidPartOfLine(Order line, int quantity)
        {          
            // ActionTickets.SplitOrder builds the voided part from line and quantity. The part
            // gets the next Id after the highest on the ticket, so ids 3, 5 and 8 give 9, and it
            // uses that Id as its LocalId too. SplitFromOrderId keeps the source line's Id so
            // CancelVoidSelectedOrder can merge the part back.
            Order voidedPart = ActionTickets.SplitOrder(line, quantity);
            voidedPart.Id = TicketModel.Orders.Max(x => x.Id) + 1;
            voidedPart.LocalId = voidedPart.Id;
            voidedPart.SplitFromOrderId = line.Id;
            voidedPart.OrderStates = enOrderState.New;
            voidedPart.OrderSubStates = enOrderSubState.Void;
            // Gives the part its own new OrderTag, which OptimizeOrderList fills on the next read
            // of OrdersList.
            voidedPart.OrderTag = new OrderTag();
            TicketModel.Orders.Add(voidedPart);

            ModifyPanelVisibility = Visibility.Collapsed;
            ModifyItemModifyPanelVisibility = Visibility.Collapsed;
            ActionButtonVoidVisibility = Visibility.Collapsed;
            ActionButtonCancelVoidVisibility = Visibility.Collapsed;
            SelectedOrdersList1 = null;
            OnPropertyChanged("SelectedOrdersList1");
            RefreshScreen();
        }

        /// <summary>
        /// Restores voided lines. Whole lines return to Submitted and Normal, and split parts are
        /// merged back into the line they came from.
        /// </summary>
        private void CancelVoidSelectedOrder()
        {
            if (SelectedOrdersList1 == null && SelectedOrder1 != null)
            {
                SelectedOrdersList1 = new ObservableCollection<Order>(new List<Order>() { SelectedOrder1 });
            }

            if (SelectedOrdersList1 == null)
            {
                return;
            }

            // Only New lines with sub-state Void qualify; one other line in the selection blocks
            // the whole action.
            if (SelectedOrdersList1.Count(x => x.OrderStates != enOrderState.New || x.OrderSubStates != enOrderSubState.Void) > 0)
            {
                MyMessageBox.MyStopMessage("Cancel Void is applicable for new void orders only!\nSelect only new void orders to apply this...", "");
                return;
            }

            // A split part can be restored only while its source line is still on the ticket as
            // Submitted and Normal. The loop below finds that source with First, which throws when
            // no match exists.
            if (SelectedOrdersList1.Any(x => x.SplitFromOrderId > 0 &&
                !TicketModel.Orders.Any(o => o.Id == x.SplitFromOrderId && o.OrderStates == enOrderState.Submitted && o.OrderSubStates == enOrderSubState.Normal)))
            {
                MyMessageBox.MyStopMessage("Cancel the void on the original line first...", "");
                return;
            }

            // Iterates over a copy of the selection, and matches each entry to the ticket's own
            // line by Id.
            foreach (var selOrder in SelectedOrdersList1.ToList())
            {
                Order selectedOrder = TicketModel.Orders.FirstOrDefault(x => x.Id == selOrder.Id);

                if (selectedOrder != null)
                {
                    if (selectedOrder.SplitFromOrderId > 0)
                    {
                        // partial-line void: remove part + merge back
                        Order parentOrder = TicketModel.Orders.First(x => x.Id == selectedOrder.SplitFromOrderId);
                        // ActionTickets.MergeSplitOrder combines the part with its source line,
                        // then the part itself is taken off the ticket.
                        ActionTickets.MergeSplitOrder(parentOrder, selectedOrder);
                        TicketModel.Orders.Remove(selectedOrder);
                    }
                    else
                    {
                        selectedOrder.OrderStates = enOrderState.Submitted;
                        selectedOrder.OrderSubStates = enOrderSubState.Normal;
                    }
                }

            }

            ModifyPanelVisibility = Visibility.Collapsed;
            ModifyItemModifyPanelVisibility = Visibility.Collapsed;
            ActionButtonVoidVisibility = Visibility.Visible;
            ActionButtonCancelVoidVisibility = Visibility.Collapsed;
            RefreshScreen();
        }

        public void RefreshScreen()
        {
            // Rebuilds the visible lines, highest Id first. The OrdersList setter then notifies
            // EventOnAddOrder.
            OrdersList = new ObservableCollection<Order>(TicketModel.Orders.OrderByDescending(x => x.Id));
            // Totals are recalculated before RemainingAmount and TotalWithTax are read for the
            // labels below.
            ActionTickets.CalculateTotals(TicketModel);

            // The balance is formatted with two decimals in the current culture.
            BalanceDueLabel = TicketModel.RemainingAmount.ToString("N2") ?? "";

            TenderedAmountLabel = "0.00";

            ReturnAmountLabel = "0.00";

            ReturnAmountPanelVisibility = Visibility.Collapsed;

            Decimal tenderedAmount = TicketModel.Payments.Sum(x => x.TenderedAmount);

            // Change due is shown only when payments exceed the total; for example, 50.00 tendered
            // on 42.50 shows 7.50 and the return panel.
            if (tenderedAmount > TicketModel.TotalWithTax)
            {
                ReturnAmountLabel = (tenderedAmount - TicketModel.TotalWithTax).ToString("N2") ?? "";
                ReturnAmountPanelVisibility = Visibility.Visible;
            }

            // Copies the name of the ticket's order source from the database whenever an id is
            // set.
            if (TicketModel.OrderSourceId > 0)
            {
                TicketModel.OrderSourceName = db.OrderSourcesList.FirstOrDefault(x => x.Id == TicketModel.OrderSourceId).Name;
            }


            if (TicketModel.Payments != null)
            {
                // Every payment gets its mode's display name from the database on each refresh.
                foreach (var pmt in TicketModel.Payments)
                {
                    PaymentMode mode = db.PaymentModesList.FirstOrDefault(x => x.Id == pmt.PaymentModeId);
                    pmt.ModeName = mode.Name;
                }
            }

            


            // The two modifier lists have no setters and are rebuilt on each get, so raising their
            // names here makes bindings fetch fresh copies.
            OnPropertyChanged("TicketModel");
            OnPropertyChanged("OrderModifiersList");
            OnPropertyChanged("ChildOrderModifiersList");
            // PaymentList is rebuilt last, from the ticket's current payments.
            PaymentList = new ObservableCollection<Payment>(TicketModel.Payments);
        }

        /// <summary>
        /// Fills each line's OrderTag captions in place and returns the same collection.
        /// CompApplied lists every compliment on the line, for example "Comps: &lt;name&gt; = 2.50,
        /// ", and stays empty when no amount is applied. PromoApplied is always reset to empty. A
        /// modifier caption is built only while empty, as "DisplayName x Quantity", and after that
        /// it is kept.
        /// </summary>
        private ObservableCollection<Order> OptimizeOrderList(ObservableCollection<Order> orders)
        {
            if (orders == null)
            {
                return orders;
            }

            foreach (Order order in orders)
            {
                if (order.OrderTag == null)
                {
                    order.OrderTag = new OrderTag();
                }

                // Runs on every read of OrdersList and queries TicketModel.TicketCompliments for
                // each line, so a ticket must be assigned first.
                var orderComps = TicketModel.TicketCompliments.Where(x => x.OrderLocalId == order.LocalId);

                decimal orderCompAmount = orderComps.Sum(x => x.AppliedAmount);

                order.OrderTag.CompApplied = "";
                if (orderCompAmount > 0)
                {
                    order.OrderTag.CompApplied = "Comps: ";

                    foreach (var comp in orderComps)
                    {
                        // Compliment names come from StaticData.compliments, not from the
                        // database.
                        Compliment compdb = StaticData.compliments.FirstOrDefault(x => x.Id == comp.ComplimentId);

                        order.OrderTag.CompApplied += compdb.Name + " = " + comp.AppliedAmount.ToString("N2") + ", ";
                    }
                }

                order.OrderTag.PromoApplied = "";


                if (order.OrderModifiers != null)
                {
                    foreach (OrderModifier om in order.OrderModifiers)
                    {
                        if (string.IsNullOrEmpty(om.OrderModifierText))
                        {
                            MenuItemPortion portion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == om.MenuItemPortionId);
                            om.OrderModifierText = string.Format("{0} x {1}", portion.DisplayName, om.Quantity);
                        }

                        // Child modifiers get captions in the same format, again only while their
                        // text is empty.
                        if (om.ChildOrdereModifiers != null)
                        {
                            foreach (OrderModifier mm in om.ChildOrdereModifiers)
                            {
                                if (string.IsNullOrEmpty(mm.OrderModifierText))
                                {
                                    MenuItemPortion portion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == mm.MenuItemPortionId);
                                    mm.OrderModifierText = string.Format("{0} x {1}", portion.DisplayName, om.Quantity);
                                }
                            }

                        }

                    }
                }



            }

            return orders;
        }

        /// <summary>
        /// Flattens the modifiers of every order on the ticket into a new collection on each get,
        /// and returns an empty one when there is no ticket or no orders.
        /// </summary>
        public ObservableCollection<OrderModifier> OrderModifiersList
        {
            get
            {
                if (TicketModel == null || TicketModel.Orders == null)
                {
                    return new ObservableCollection<OrderModifier>();
                }
                else
                {
                    List<OrderModifier> orderModifiers = new List<OrderModifier>();
                    foreach (Order order in TicketModel.Orders)
                    {
                        foreach (OrderModifier orderModifier in order.OrderModifiers)
                        {
                            orderModifiers.Add(orderModifier);
                        }
                    }

                    return new ObservableCollection<OrderModifier>(orderModifiers);
                }
            }
        }

        /// <summary>
        /// Gathers the child modifiers of the first selected line's modifiers only. It returns an
        /// empty collection when no ticket, orders or selection exists.
        /// </summary>
        public ObservableCollection<OrderModifier> ChildOrderModifiersList
        {
            get
            {
                if (TicketModel == null || TicketModel.Orders == null || SelectedOrdersList1 == null)
                {
                    return new ObservableCollection<OrderModifier>();
                }
                else
                {
                    List<OrderModifier> orderModifiers = new List<OrderModifier>();

                    foreach (OrderModifier orderModifier in SelectedOrdersList1.FirstOrDefault().OrderModifiers)
                    {
                        if (orderModifier.ChildOrdereModifiers != null)
                        {
                            foreach (OrderModifier childOrderModifier in orderModifier.ChildOrdereModifiers)
                            {
                                orderModifiers.Add(childOrderModifier);
                            }
                        }
                    }

                    return new ObservableCollection<OrderModifier>(orderModifiers);
                }
            }
        }
        /// <summary>
        /// These read Settings on each get and raise no change notification, so a settings change
        /// shows only when the binding reads them again.
        /// </summary>
        public Single PaymentPanelWidth
        {
            get
            {
                return Settings.PaymentPanelWidth;
            }
        }
        public Int32 PaymentPanelColumnCount
        {
            get
            {
                return Settings.PaymentPanelColumnCount;
            }
        }

        private String _TenderedAmountLabel;
        /// <summary>
        /// RefreshScreen resets this label to "0.00" on every refresh.
        /// </summary>
        public String TenderedAmountLabel
        {
            get { return _TenderedAmountLabel; }
            set
            {
                _TenderedAmountLabel = value;
                OnPropertyChanged("TenderedAmountLabel");
            }
        }

        private String _BalanceDueLabel;
        /// <summary>
        /// Set by RefreshScreen from TicketModel.RemainingAmount after totals are recalculated.
        /// </summary>
        public String BalanceDueLabel
        {
            get { return _BalanceDueLabel; }
            set
            {
                _BalanceDueLabel = value;
                OnPropertyChanged("BalanceDueLabel");
            }
        }

        private String _ReturnAmountLabel;
        /// <summary>
        /// Set by RefreshScreen to "0.00", or to the amount tendered beyond the total.
        /// </summary>
        public String ReturnAmountLabel
        {
            get { return _ReturnAmountLabel; }
            set
            {
                _ReturnAmountLabel = value;
                OnPropertyChanged("ReturnAmountLabel");
            }
        }
        /// <summary>
        /// Asks the owner to close the ticket screen, passing true and no ticket. Nothing happens
        /// while CloseTicketAction is unset.
        /// </summary>
        public void CloseOrderScreen()
        {
            if (CloseTicketAction != null)
            {
                CloseTicketAction(true, null, null);
            }
        }
    }
}
