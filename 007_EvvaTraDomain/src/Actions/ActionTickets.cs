/*
 * Turns incoming API orders and till edits into saved tickets, and moves, splits, merges and voids
 * their lines. GenerateTicketFromApiOrder builds a ticket and hands it to SaveTicket. SaveTicket
 * and ModifyTicket follow the same path: validate the ticket, check minimum modifiers, prepare new
 * lines with OptimizeNewOrder, recompute totals with CalculateTotals, set the payment state, add
 * cash book rows, build the QR code, and save. Closed sales with value get a branch voucher number
 * under a database application lock, and that lock is released only after SaveChanges. Most
 * methods share the instance's DataContext, and CalculateTotals and GetOrderModifierPriceTotal
 * also share a running modifier-price field.
 */
using EvvaTra.Domain;
using EvvaTra.Domain.Models;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Common;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Objects;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using eInvoice;
using eInvoice.Tags;
using System.Linq;
using EvvaTra.Domain.Events;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Globalization;

namespace EvvaTra.Domain.Actions
{
    /// <summary>
    /// Entities that one call loads through the shared context stay tracked for as long as the
    /// instance lives. A later SaveChanges from any method therefore writes those entities too.
    /// </summary>
    public class ActionTickets : AccionAccounts
    {
        /// <summary>
        /// Shared by most methods of the instance. MoveOrdersToAnotherTable and SetTableLock open
        /// their own contexts instead, so their reads and writes do not go through this one.
        /// </summary>
        private DataContext db = new DataContext();
        /// <summary>
        /// Source of the branch order number, ticket numbers, starting voucher data and tax results
        /// used while saving and modifying.
        /// </summary>
        private ActionLibrary ActLib = new ActionLibrary();
        /// <summary>
        /// Written and read only by SaveTicketOld, which keeps the business date here between its
        /// steps.
        /// </summary>
        DateTime DOB;
        /// <summary>
        /// Running total for one order at a time. CalculateTotals sets it to 0 before each line,
        /// and GetOrderModifierPriceTotal adds to it recursively.
        /// </summary>
        decimal OrderModifierPriceTotal = 0;

        /// <summary>
        /// Raised by GenerateTicketFromApiOrder only after SaveTicket has returned without
        /// throwing, with the saved ticket as the argument.
        /// </summary>
        public event TicketCreateEventHandler TicketCreatedEvent;

        /// <summary>
        /// Builds a ticket from an API order by following the chain order source, entity, entity
        /// layout, revenue center and first ticket type, throwing at the first missing link. It
        /// finds or creates the client, then adds one line per item with LocalIds 1, 2, 3 and so
        /// on. A positive item discount becomes a compliment tied to that LocalId. The ticket is
        /// then saved through SaveTicket together with the API order id.
        /// </summary>
        public Ticket GenerateTicketFromApiOrder(ApiOrder apiOrder, int ApiOrderTerminalId, int ApiOrderUserId, int DiscountComplimentId)
        {
            // The terminal and user ids come from configuration, so a value below 1 stops the
            // import before anything is read or written.
            if (ApiOrderTerminalId < 1)
                throw new Exception("API_ORDER_TERMINAL_ID is invalid in setup.ini! ");
            if (ApiOrderUserId < 1)
                throw new Exception("API_ORDER_USER_ID is invalid in setup.ini! ");
            // The user must exist because its Id is the cash book user passed to SaveTicket.
            Employee emp = db.EmployeesList.FirstOrDefault(x => x.Id == ApiOrderUserId);
            if (emp == null)
                throw new Exception("API_ORDER_USER_ID is invalid in setup.ini! ");

            // Read only so its name can appear in the error message below.
            OrderSource orderSource = db.OrderSourcesList.FirstOrDefault(x => x.Id == apiOrder.OrderSourceId);

            // The first business date that is not closed. SaveTicket later replaces the ticket's
            // DOB with the latest business date, and OptimizeNewOrder copies that value onto each
            // line.
            BusinessDate bDate = db.BusinessDatesList.FirstOrDefault(x => x.IsClosed == false);

            // The order source must map to an entity; that entity becomes the ticket's table.
            Entity entity = db.EntityList.FirstOrDefault(x => x.OrderSourceId == apiOrder.OrderSourceId);
            if (entity == null)
                throw new Exception("Order source '" + orderSource.Name + "' is not attached with entity!");


            // The layout is matched through its delivery entity. It leads to the revenue center,
            // and the revenue center's first ticket type is used.
            EntityLayout entityLayout = db.EntityLayoutsList.FirstOrDefault(x => x.DeliveryEntityId == entity.Id);
            if (entityLayout == null)
                throw new Exception("Entity is not matching with any entity layout!");

            RevenueCenter rc = db.RevenueCentersList.FirstOrDefault(x => x.Id == entityLayout.RevenueCenterId);
            if (rc == null)
                throw new Exception("Entity layout is not matching with any Revenue center!");
            TicketType tType = rc.TicketTypes.FirstOrDefault();

            // Lines from either of the two named agents override the default label. One takes the
            // channel enum's name and the other a fixed name.
            string orderSourceName = "Cashier";
            if (apiOrder.onlineOrderAgent == MyEnums.OnlineOrderAgent.Deliverect)
                orderSourceName = apiOrder.DeliverectChannel.ToString();
            else if (apiOrder.onlineOrderAgent == MyEnums.OnlineOrderAgent.Jahez)
                orderSourceName = "Jahez";

            // Both terminal fields start as the API terminal. SaveTicket later sets
            // CurrentTerminalId to 0, so the ticket is not held by that terminal after saving.
            Ticket tic = new Ticket()
            {
                IdFromSource = apiOrder.IdFromSource,
                Note = apiOrder.Note,
                OrderSourceId = apiOrder.OrderSourceId,
                EntityId = entity.Id,
                IsClosed = false,
                BranchId = apiOrder.BranchId,
                DOB = bDate.DOB,
                GuestCount = 1,
                IsLocked = false,
                RevenueCenterId = rc.Id,
                TicketTypeId = tType.Id,
                TerminalId = ApiOrderTerminalId,
                CurrentTerminalId = ApiOrderTerminalId,
                channelOrderDisplayId = apiOrder.channelOrderDisplayId,
                ChannelOrderId = apiOrder.ChannelOrderId,
                OrderSourceName = orderSourceName
            };
            // A client is matched on an exact name and phone pair. A different spelling of the
            // same person produces a second client row.
            Client CustomerDetail = db.ClientsList.FirstOrDefault(x => x.Name == apiOrder.CustomerName && x.ContactNumber == apiOrder.CustomerPhoneNo);
            if (CustomerDetail == null)
            {
                db.ClientsList.Add(new Client
                {
                    Name = apiOrder.CustomerName,
                    ContactNumber = apiOrder.CustomerPhoneNo
                });
                // Saved straight away so the new client gets an Id. This write stays in place even
                // if the ticket save later throws.
                db.SaveChanges();
                // Read back by the same name and phone pair to obtain the Id that the insert
                // produced.
                Client cust = db.ClientsList.FirstOrDefault(x => x.Name == apiOrder.CustomerName && x.ContactNumber == apiOrder.CustomerPhoneNo);
                if (cust == null)
                    throw new Exception("Could not add new customer");
                tic.ClientId = cust.Id;
            }
            else
                tic.ClientId = CustomerDetail.Id;

            // Compliments refer to lines by this number. SaveTicket numbers the lines again from 1
            // in the order it enumerates them.
            int OrderLocalId = 1;
            foreach (ApiOrderItem item in apiOrder.OrderItems)
            {
                // The amounts copied here are provisional. CalculateTotals in SaveTicket rebuilds
                // Price, Amount, Discount and the tax figures from OrderPrice, modifier prices and
                // compliments.
                Order ord = new Order()
                {
                    LocalId = OrderLocalId,
                    DOB = bDate.DOB,
                    TerminalId = ApiOrderTerminalId,
                    Amount = item.Amount,
                    AmountAfterDiscount = item.AmountAfterDiscount,
                    AmountWithoutTax = item.AmountWithoutTax,
                    AmountWithTax = item.AmountWithTax,
                    BranchId = apiOrder.BranchId,
                    MenuItemGroupId = 0,
                    MenuItemId = item.MenuItemId,
                    MenuItemAltName = item.MenuItemLocalName,
                    MenuItemName = item.MenuItemName,
                    PortionAltName = item.PortionLocalName,
                    PortionName = item.PortionName,
                    MenuItemPortionId = item.MenuItemPortionId,
                    OrderStates = MyEnums.enOrderState.New,
                    OrderSubStates = MyEnums.enOrderSubState.Normal,
                    OrderPrice = item.OrderPrice,
                    Quantity = item.Quantity,
                    Price = item.Price,
                    PortionCount = 1,
                    StringTag = "",
                    Note = item.Note
                };
                // The item's discount is stored as a compliment. CalculateTotals then sums it into
                // the line's Discount. For example, a discount of 2.50 on LocalId 3 gives that
                // line a Discount of 2.50.
                if (item.Discount > 0)
                {
                    // The configured discount compliment must exist, and this is checked for every
                    // discounted item.
                    int comCount = db.ComplimentsList.Count(x => x.Id == DiscountComplimentId);
                    if (comCount < 1)
                        throw new Exception("Configure API_ORDER_DISC_COMP_ID in setup.ini!");
                    tic.TicketCompliments.Add(new TicketCompliment()
                    {
                        OrderLocalId = OrderLocalId,
                        AppliedAmount = item.Discount,
                        AppliedQty = 1,
                        ComplimentId = DiscountComplimentId
                    });
                }
                if (item.ApiOrderModifiers != null && item.ApiOrderModifiers.Count > 0)
                {
                    foreach (ApiOrderModifier mod in item.ApiOrderModifiers)
                    {
                        foreach (ApiOrderModifierItem modItem in mod.ApiOrderModifierItems)
                        {
                            // An id that does not parse stays 0 and is looked up as 0.
                            int ModItemId = 0;
                            int.TryParse(modItem.ModifierItemId, out ModItemId);
                            ModifierGroupItem mgi = db.ModifierGroupItemsList.FirstOrDefault(x => x.Id == ModItemId);
                            if (mgi == null)
                                throw new Exception(string.Format("Modifier Group Item Id '{0}' not matching with any", ModItemId));

                            // The portion's menu item supplies the modifier's display name in
                            // OrderModifierText.
                            MenuItemPortion MenuItemPortion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == mgi.MenuItemPortionId);
                            if (MenuItemPortion == null)
                                throw new Exception(string.Format("MenuItem portion Id '{0}' not matching with any", mgi.MenuItemPortionId));
                            if (ModItemId > 0)
                            {
                                // The quantity here is per single item. OptimizeNewOrder later
                                // multiplies it by the line quantity, so a modifier quantity of 1
                                // on an item quantity of 2 is saved as 2.
                                ord.OrderModifiers.Add(new OrderModifier()
                                {
                                    BranchId = ApiOrderTerminalId,
                                    ModifierGroupId = mgi.ModifierGroupId,
                                    ModifierGroupItemId = mgi.Id,
                                    MenuItemPortionId = MenuItemPortion.Id,
                                    Price = modItem.Price,
                                    Quantity = modItem.Quantity,
                                    OrderModifierText = string.Format("{0} x {1}", MenuItemPortion.menuItem.ItemName, modItem.Quantity),
                                });
                            }
                        }
                    }
                }
                // LocalId advances only after the line and its compliment have both used the
                // current value.
                tic.Orders.Add(ord);
                OrderLocalId++;
            }
            try
            {
                SaveTicket(tic, apiOrder.BranchId, ApiOrderTerminalId, emp.Id, apiOrder.Id);
                // Handlers run only when SaveTicket has returned, so they always see a saved
                // ticket with its Id set.
                TicketCreatedEvent?.Invoke(this, tic);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack are not passed
                // on.
                throw new Exception(ex.Message);
            }
            return tic;
        }

        /// <summary>
        /// Prepares an incoming New/Normal line for insertion. It resets Id, copies names from
        /// the menu portion (Single throws if the portion is missing) and scales every modifier
        /// quantity by the order quantity. It must run only once per order, because a second call
        /// multiplies the quantities again. Example: a modifier with quantity 2 on an order of
        /// quantity 3 becomes 6.
        /// </summary>
        private void OptimizeNewOrder(Ticket ticket, Order newOrder)
        {
            // This method is to Optimize new orders for adding in the previous order
            if (newOrder.OrderStates == MyEnums.enOrderState.New && newOrder.OrderSubStates == MyEnums.enOrderSubState.Normal)
            {
                // An Id of 0 makes the context treat the line as a new row, even when the till
                // sent a copy that carried an Id.
                newOrder.Id = 0;
                newOrder.BranchId = ticket.BranchId;
                // The names are always taken from the menu portion and never from the incoming
                // copy.
                MenuItemPortion singleMenuItemPortion = db.menuItemPortionsList.Single(x => x.Id == newOrder.MenuItemPortionId);
                newOrder.MenuItemId = singleMenuItemPortion.MenuItemId;
                newOrder.MenuItemName = singleMenuItemPortion.menuItem.ItemName;
                newOrder.MenuItemAltName = singleMenuItemPortion.menuItem.SeconfName;
                newOrder.PortionName = singleMenuItemPortion.PortionName;
                newOrder.PortionAltName = singleMenuItemPortion.PortionAltName;
                newOrder.DOB = ticket.DOB;
                // SaveTicket sets LastOrderDate to the save time before calling here. ModifyTicket
                // overwrites both times afterwards with its own timestamp.
                newOrder.CreatedDateTime = ticket.LastOrderDate;
                newOrder.LastUpdateDateTime = ticket.LastOrderDate;

                newOrder.IncreaseInventory = false;

                if (newOrder.Note == null)
                    newOrder.Note = "";

                // The loop runs over a copy so that modifiers can be removed from the real
                // collection while iterating.
                foreach (OrderModifier om in newOrder.OrderModifiers.ToList())
                {
                    // The old order link is cleared so the modifier is stored under this new line.
                    om.Order = null;
                    om.OrderId = 0;
                    om.DOB = ticket.DOB;
                    // Convert.ToInt32 rounds a decimal quantity to the nearest whole number, with
                    // halves going to the even number. A line quantity of 0.4 therefore gives 0,
                    // and every modifier is removed; 2.5 gives 2.
                    om.Quantity = om.Quantity * Convert.ToInt32(newOrder.Quantity);
                    // A modifier whose scaled quantity is 0 or less is removed from the
                    // collection, so it is never saved.
                    if (om.Quantity < 1)
                    {
                        newOrder.OrderModifiers.Remove(om);
                        continue;
                    }
                    om.BranchId = ticket.BranchId;

                    // Children are scaled by the same line quantity, not by their parent
                    // modifier's quantity.
                    if (om.ChildOrdereModifiers != null && om.ChildOrdereModifiers.Count() > 0)
                        OptimizeNewOrderChildModifiers(ticket, newOrder, om.ChildOrdereModifiers);

                }
            }
        }
        /// <summary>
        /// Applies the same detaching, scaling, pruning and branch stamping at every nested level,
        /// recursing while children exist.
        /// </summary>
        private void OptimizeNewOrderChildModifiers(Ticket ticket, Order order, ICollection<OrderModifier> ChilOrderModifiers)
        {
            // This method is to Optimize new orders for adding in the previous order
            foreach (OrderModifier om in ChilOrderModifiers.ToList())
            {
                om.Order = null;
                // Children take a null OrderId where top-level modifiers take 0.
                om.OrderId = null;
                om.DOB = ticket.DOB;
                // For example, a child with quantity 1 under a line of quantity 4 becomes 4,
                // whatever its parent modifier's quantity is.
                om.Quantity = om.Quantity * Convert.ToInt32(order.Quantity);
                if (om.Quantity < 1)
                {
                    ChilOrderModifiers.Remove(om);
                    continue;
                }


                om.BranchId = ticket.BranchId;

                if (om.ChildOrdereModifiers != null && om.ChildOrdereModifiers.Count() > 0)
                    OptimizeNewOrderChildModifiers(ticket, order, om.ChildOrdereModifiers);

            }
        }

        /// <summary>
        /// Handles an incoming void that points at a saved line through SplitFromOrderId. It does
        /// nothing when that line is missing or no longer Normal. Voiding the full quantity or more
        /// voids the saved line in place. A smaller quantity is split off as a new Void line.
        /// Example: saved quantity 3, void 1 leaves the parent at 2 active plus a new line of 1
        /// void.
        /// </summary>
        private void VoidPartOfSavedOrder(Ticket savedTicket, Order voidLine,
                                       DateTime modifyDateTime, ref int nextLocalId)
        {
            // The parent is searched only among the lines loaded with the saved ticket.
            Order parent = savedTicket.Orders.FirstOrDefault(x => x.Id == voidLine.SplitFromOrderId);
            if (parent == null || parent.OrderSubStates != MyEnums.enOrderSubState.Normal)
                return;


            // A void quantity equal to or above the saved one needs no split, so the whole saved
            // line turns Void.
            if (voidLine.Quantity >= parent.Quantity)
            {
                parent.OrderSubStates = MyEnums.enOrderSubState.Void;
                parent.LastUpdateDateTime = modifyDateTime;
                parent.Note = voidLine.Note;
                return;
            }


            // SplitOrder lowers the parent's quantity and returns a new line that carries a
            // proportional share of the stored amounts.
            Order void_line = SplitOrder(parent, voidLine.Quantity);
            void_line.OrderStates = MyEnums.enOrderState.Submitted;
            void_line.OrderSubStates = MyEnums.enOrderSubState.Void;
            // Passed by reference so that any later new lines in the same ModifyTicket call keep
            // numbering after this one.
            void_line.LocalId = nextLocalId++;
            void_line.LastUpdateDateTime = modifyDateTime;
            void_line.Note = voidLine.Note ?? "";
            void_line.VoidReason = voidLine.VoidReason;


            parent.LastUpdateDateTime = modifyDateTime;


            // CalculateTotals skips Void lines, so the new line keeps its split amounts but adds
            // nothing to the ticket totals.
            savedTicket.Orders.Add(void_line);
        }

        /// <summary>
        /// Copies the line's header and splits off the given quantity. Stored amounts are scaled by
        /// quantity divided by the source quantity and rounded to 2 places. For example, source
        /// quantity 3 with Amount 30.00 and a split of 1 gives a share of 1/3 and a part Amount of
        /// 10.00. Only the source's quantity is reduced; its amounts are not changed here. Id,
        /// LocalId and the states are not copied, and modifiers are split with the same share.
        /// </summary>
        public static Order SplitOrder(Order source, decimal quantity)
        {
            decimal srcQty = source.Quantity;
            // A zero source quantity gives a share of 0, so every scaled amount in the part is 0
            // and no division by zero happens.
            decimal share = srcQty == 0 ? 0 : quantity / srcQty;

            Order part = new Order
            {
                TicketId = source.TicketId,
                BranchId = source.BranchId,
                TerminalId = source.TerminalId,
                MenuItemGroupId = source.MenuItemGroupId,
                MenuItemId = source.MenuItemId,
                MenuItemName = source.MenuItemName,
                MenuItemAltName = source.MenuItemAltName,
                MenuItemPortionId = source.MenuItemPortionId,
                PortionName = source.PortionName,
                PortionAltName = source.PortionAltName,
                PortionCount = source.PortionCount,
                OrderPrice = source.OrderPrice,
                ModifierPrice = source.ModifierPrice,
                Price = source.Price,
                Quantity = quantity,
                Locked = source.Locked,

                Amount = Math.Round(source.Amount * share, 2),
                Discount = Math.Round(source.Discount * share, 2),
                AmountAfterDiscount = Math.Round(source.AmountAfterDiscount * share, 2),
                Tax = Math.Round(source.Tax * share, 2),
                AmountWithoutTax = Math.Round(source.AmountWithoutTax * share, 2),
                AmountWithTax = Math.Round(source.AmountWithTax * share, 2),

                IncreaseInventory = source.IncreaseInventory,
                OrderNumber = source.OrderNumber,
                VoidReason = source.VoidReason,
                StringTag = source.StringTag,
                CreatingUserName = source.CreatingUserName,
                CreatedDateTime = source.CreatedDateTime,
                LastUpdateDateTime = source.LastUpdateDateTime,
                DOB = source.DOB,
                Note = source.Note,
                DisplayItemName = source.DisplayItemName,
                DisplayPortionName = source.DisplayPortionName
            };

            // For example, 3 minus 1 leaves the source at 2.
            source.Quantity = srcQty - quantity;

            // Each source modifier gives a matching clone in the same position. MergeSplitOrder
            // depends on this when it pairs modifiers by index.
            if (source.OrderModifiers != null)
            {
                foreach (OrderModifier om in source.OrderModifiers.ToList())
                {
                    OrderModifier clone = SplitModifier(om, share);
                    part.OrderModifiers.Add(clone);
                }
            }
            return part;
        }

        /// <summary>
        /// Splits a modifier quantity by the share, rounding halves away from zero and never taking
        /// more than the modifier has. Quantity 3 at share 1/3 gives 1 and leaves 2. Quantity 1 at
        /// share 0.5 gives 1 and leaves 0. Children are split the same way, recursively.
        /// </summary>
        private static OrderModifier SplitModifier(OrderModifier om, decimal share)
        {
            // The result is capped below, so rounding up can never take more than the modifier's
            // quantity.
            int splitQty = (int)Math.Round(om.Quantity * share, MidpointRounding.AwayFromZero);
            if (splitQty > om.Quantity)
                splitQty = om.Quantity;

            OrderModifier part = new OrderModifier
            {
                ModifierGroupId = om.ModifierGroupId,
                ModifierGroupItemId = om.ModifierGroupItemId,
                MenuItemPortionId = om.MenuItemPortionId,
                ParentMenuItemPortionId = om.ParentMenuItemPortionId,
                DOB = om.DOB,

                Quantity = splitQty,
                Price = om.Price,
                BranchId = om.BranchId,
                HasChildModifier = om.HasChildModifier,
            };

            // The display texts of the source are cleared because they no longer match its new
            // quantity.
            om.Quantity -= splitQty;
            om.OrderModifierText = null;
            om.OrderModifierLocalText = null;

            if (om.ChildOrdereModifiers != null)
            {
                foreach (OrderModifier child in om.ChildOrdereModifiers.ToList())
                {
                    part.ChildOrdereModifiers.Add(SplitModifier(child, share));
                }
            }
            return part;
        }

        /// <summary>
        /// Puts a split part back by adding its quantity to the source and merging modifier
        /// quantities position by position. Stored amounts are not touched.
        /// </summary>
        public static void MergeSplitOrder(Order source, Order part)
        {
            source.Quantity += part.Quantity;

            if (source.OrderModifiers != null && part.OrderModifiers != null)
                MergeModifiers(source.OrderModifiers.ToList(), part.OrderModifiers.ToList());
        }

        /// <summary>
        /// Pairs modifiers by index, up to the shorter list, and ignores any extra entries. For
        /// example, quantities [2,1] merged with [1,1] become [3,2]. Cleared texts are left to be
        /// rebuilt elsewhere.
        /// </summary>
        private static void MergeModifiers(List<OrderModifier> into, List<OrderModifier> from)
        {
            for (int i = 0; i < into.Count && i < from.Count; i++)
            {
                into[i].Quantity += from[i].Quantity;
                into[i].OrderModifierText = null;
                into[i].OrderModifierLocalText = null;
                if (into[i].ChildOrdereModifiers != null && from[i].ChildOrdereModifiers != null)
                    MergeModifiers(into[i].ChildOrdereModifiers.ToList(),
                                   from[i].ChildOrdereModifiers.ToList());
            }
        }

        /// <summary>
        /// Moves every checked ticket into the one with the highest Id. Its lines, compliments and
        /// payments go across, and the root's totals absorb theirs. The merged tickets are then
        /// zeroed, closed and cleared of their voucher numbers. A null or empty list returns false,
        /// and any failure is rethrown with only its message.
        /// </summary>
        public bool MergCheckedTickets(List<Ticket> checkedTickets)
        {
            if (checkedTickets == null || checkedTickets.Count < 1)
                return false;
            try
            {
                // The ticket with the highest Id in the list becomes the root.
                int RootTicketId = checkedTickets.OrderBy(x => x.Id).Last().Id;
                Ticket RootTicket = db.TicketsList.FirstOrDefault(x => x.Id == RootTicketId);
                // LocalIds coming in are shifted past the root's highest LocalId, which is 0 when
                // the root has no lines.
                int localIdOffset = db.OrdersList.Where(x => x.TicketId == RootTicketId).Max(x => (int?)x.LocalId) ?? 0;

                foreach (Ticket item in checkedTickets)
                {
                    if (item.Id != RootTicketId)
                    {
                        Ticket ticket2Merg = db.TicketsList.FirstOrDefault(x => x.Id == item.Id);
                        int mergedMaxLocalId = 0;
                        foreach (var order in db.OrdersList.Where(x => x.TicketId == ticket2Merg.Id))
                        {
                            order.TicketId = RootTicketId;
                            mergedMaxLocalId = Math.Max(mergedMaxLocalId, order.LocalId);
                            order.LocalId += localIdOffset;
                            db.Entry(order).State = EntityState.Modified;
                        }
                        // Compliments get the same shift, so they still point to the lines they
                        // discounted.
                        foreach (var compliment in ticket2Merg.TicketCompliments.ToList())
                        {
                            compliment.OrderLocalId += localIdOffset;
                            // Adding the compliment to the root's collection moves it to the root
                            // ticket.
                            RootTicket.TicketCompliments.Add(compliment);
                        }
                        localIdOffset += mergedMaxLocalId;
                        foreach (var payment in db.PaymentsList.Where(x => x.TicketId == ticket2Merg.Id))
                        {
                            payment.TicketId = RootTicketId;
                            db.Entry(payment).State = EntityState.Modified;
                        }

                        // Totals are summed rather than recomputed, so the root's figures are
                        // exactly the stored figures of every merged ticket added together.
                        RootTicket.GuestCount += ticket2Merg.GuestCount;
                        RootTicket.TotalAmount += ticket2Merg.TotalAmount;
                        RootTicket.TotalAfterDiscount += ticket2Merg.TotalAfterDiscount;
                        RootTicket.TotalDiscount += ticket2Merg.TotalDiscount;
                        RootTicket.TotalPaid += ticket2Merg.TotalPaid;
                        RootTicket.TotalTax += ticket2Merg.TotalTax;
                        RootTicket.TotalWithoutTax += ticket2Merg.TotalWithoutTax;
                        RootTicket.TotalWithTax += ticket2Merg.TotalWithTax;
                        RootTicket.RemainingAmount += ticket2Merg.RemainingAmount;

                        ticket2Merg.TotalAmount = 0;
                        ticket2Merg.TotalAfterDiscount = 0;
                        ticket2Merg.TotalDiscount = 0;
                        ticket2Merg.TotalPaid = 0;
                        ticket2Merg.TotalTax = 0;
                        ticket2Merg.TotalWithoutTax = 0;
                        ticket2Merg.TotalWithTax = 0;
                        ticket2Merg.RemainingAmount = 0;
                        ticket2Merg.IsClosed = true;
                        // The emptied ticket must not keep a voucher number once it has no value.
                        ClearVoucherNumber(ticket2Merg);

                        db.Entry(ticket2Merg).State = EntityState.Modified;
                    }
                }
                db.Entry(RootTicket).State = EntityState.Modified;

                // One SaveChanges writes every moved line, compliment, payment and ticket
                // together.
                db.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Creates an empty ticket on the destination table through SaveTicket, then points the
        /// chosen lines at it. Only each line's TicketId changes, and neither ticket's totals are
        /// recomputed here.
        /// </summary>
        public bool MoveOrdersToAnotherTableOld(int DestinationTableId, List<Order> OrdersToMove, int UserId)
        {
            if (OrdersToMove == null)
                return false;

            List<int> orderIdsToMove = OrdersToMove.Select(o => o.Id).ToList();

            if (orderIdsToMove.Count < 1)
                return false;

            // All lines are taken to belong to the ticket of the first line in the list.
            int SourceTicketId = OrdersToMove.FirstOrDefault().TicketId;

            Ticket sourceTicket = db.TicketsList.AsNoTracking().FirstOrDefault(x => x.Id == SourceTicketId);

            if (sourceTicket == null)
                return false;

            Ticket destinationTicket = new Ticket
            {
                EntityId = DestinationTableId,

                BranchId = sourceTicket.BranchId,
                OrderSourceId = sourceTicket.OrderSourceId,
                ClientId = sourceTicket.ClientId,
                RevenueCenterId = sourceTicket.RevenueCenterId,

                TerminalId = sourceTicket.TerminalId,
                CurrentTerminalId = 0,

                Note = sourceTicket.Note,
                TicketTypeId = sourceTicket.TicketTypeId
            };

            try
            {
                // The new ticket has no lines, so its TotalAmount stays 0 and SaveTicket closes it
                // as fully paid without adding it to the context.
                if (SaveTicket(destinationTicket, destinationTicket.BranchId, destinationTicket.TerminalId, UserId))
                {
                    // Because SaveTicket did not add it, its Id is still below 1, so it is added
                    // and saved here to get an Id.
                    if (destinationTicket.Id < 1)
                    {
                        db.TicketsList.Add(destinationTicket);
                        db.SaveChanges();
                    }
                    foreach (Order toMove in db.OrdersList.Where(x => orderIdsToMove.Contains(x.Id)))
                    {
                        toMove.TicketId = destinationTicket.Id;
                        db.Entry(toMove).State = EntityState.Modified;
                    }
                    // Undoes the closed, fully paid state that SaveTicket gave the empty ticket.
                    destinationTicket.IsClosed = false;
                    destinationTicket.TicketPaymentStates = MyEnums.enTicketPaymentState.UnPaid;

                    db.SaveChanges();
                    return true;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Uses its own context, so nothing tracked by this instance is saved with it. It creates a
        /// new open ticket on the destination table with the source's header. Totals come from the
        /// moved lines' stored amounts, and the same amounts come off the source's totals. The
        /// source is closed as empty when no other lines remain on it.
        /// </summary>
        public bool MoveOrdersToAnotherTable(int DestinationTableId,
                                      List<Order> OrdersToMove,
                                      int UserId)
        {
            if (OrdersToMove == null || !OrdersToMove.Any()) return false;

            // Nothing tracked by the shared context is involved; everything below is written by
            // this context's single SaveChanges.
            using (var ctx = new DataContext())
            {
                var sourceOrderIds = OrdersToMove.Select(o => o.Id).ToList();
                var first = OrdersToMove.First(); 

                // Read without tracking because only its header values are copied. The tracked
                // copy is loaded separately below for its totals.
                var sourceTicket = ctx.TicketsList.AsNoTracking()
                                      .FirstOrDefault(x => x.Id == first.TicketId);
                if (sourceTicket == null) return false;

                var dest = new Ticket
                {
                    EntityId = DestinationTableId,

                    BranchId = sourceTicket.BranchId,
                    OrderSourceId = sourceTicket.OrderSourceId,
                    ClientId = sourceTicket.ClientId,
                    RevenueCenterId = sourceTicket.RevenueCenterId,

                    TerminalId = sourceTicket.TerminalId,
                    TicketTypeId = sourceTicket.TicketTypeId,
                    Note = sourceTicket.Note,

                    IsClosed = false,
                    TicketStates = MyEnums.enTicketState.Submitted,
                    TicketPaymentStates = MyEnums.enTicketPaymentState.UnPaid,
                    TransactionDate = DateTime.Now,
                    DOB =  sourceTicket.DOB, 
                    LastOrderDate = DateTime.Now,
                    LastPaymentDate = DateTime.Now,
                    LastUpdateTime = DateTime.Now
                };
                // Added before the lines are re-pointed so that all of them are inserted and
                // updated in the same save.
                ctx.TicketsList.Add(dest);       

                var moved = ctx.OrdersList.Where(o => sourceOrderIds.Contains(o.Id))
                                          .ToList();
                foreach (var o in moved)
                {
                    // Pointing the line at the new ticket object moves it there once the ticket
                    // gets its Id during SaveChanges.
                    o.Ticket = dest;
                    ctx.Entry(o).State = EntityState.Modified;
                }
                // A moved line's compliments go with it; they are matched by its LocalId, which
                // the line keeps.
                var movedLocalIds = moved.Select(x => x.LocalId).ToList();
                foreach (var compliment in ctx.TicketComplimentsList.Where(c => c.TicketId == sourceTicket.Id && movedLocalIds.Contains(c.OrderLocalId)).ToList())
                {
                    compliment.Ticket = dest;
                }

                // For example, moving two lines with AmountWithTax 11.50 and 5.75 gives the new
                // ticket a TotalWithTax of 17.25.
                dest.TotalAmount = moved.Sum(x => x.Amount);
                dest.TotalDiscount = moved.Sum(x => x.Discount);
                dest.TotalAfterDiscount = moved.Sum(x => x.AmountAfterDiscount);
                dest.TotalTax = moved.Sum(x => x.Tax);
                dest.TotalWithoutTax = moved.Sum(x => x.AmountWithoutTax);
                dest.TotalWithTax = moved.Sum(x => x.AmountWithTax);
                var source = ctx.TicketsList.FirstOrDefault(x => x.Id == sourceTicket.Id);
                // Checked against the database with the moved ids excluded, because the moved
                // lines are not saved yet at this point.
                if (!ctx.OrdersList.Any(o => o.TicketId == sourceTicket.Id &&
                                             !sourceOrderIds.Contains(o.Id)))
                {
                    // CloseEmptyTicket zeroes every total, TotalPaid included, and marks the
                    // ticket closed. It does not save anything.
                    CloseEmptyTicket(source);
                }
                else
                {
                    // The lines left behind keep the source open; the moved lines' amounts leave
                    // its totals.
                    source.TotalAmount -= dest.TotalAmount;
                    source.TotalDiscount -= dest.TotalDiscount;
                    source.TotalAfterDiscount -= dest.TotalAfterDiscount;
                    source.TotalTax -= dest.TotalTax;
                    source.TotalWithoutTax -= dest.TotalWithoutTax;
                    source.TotalWithTax -= dest.TotalWithTax;
                    // For example, a source with TotalWithTax 40, 17.25 moved out and 10 paid ends
                    // with RemainingAmount 12.75.
                    source.RemainingAmount = source.TotalWithTax - source.TotalPaid;
                }

                try { ctx.SaveChanges(); }
                catch (Exception ex) { throw new Exception(ex.Message); }

                return true;          
            }     
        }

        /// <summary>
        /// Older save path. It keeps the business date in the DOB field and numbers lines before
        /// OptimizeNewOrder runs. A ticket is marked closed only when the remaining amount is
        /// exactly 0.
        /// </summary>
        public bool SaveTicketOld(Ticket TicketEntity, int BranchId, int TerminalId, int UserId, int ApiOrderId = 0)
        {
            DateTime Now = DateTime.Now;
            try
            {
                try
                {
                    // When no business date exists, the null result throws inside this try, and
                    // the current time is used instead.
                    DOB = db.BusinessDatesList.OrderByDescending(x => x.DOB)
                        .FirstOrDefault().DOB;
                }
                catch (Exception)
                {
                    DOB = Now;
                }

                TicketEntity.LastUpdateTime = Now;
                TicketEntity.LastOrderDate = Now;
                TicketEntity.TransactionDate = Now;
                TicketEntity.LastPaymentDate = Now;
                TicketEntity.BranchId = BranchId;
                TicketEntity.TerminalId = TerminalId;
                TicketEntity.DOB = DOB;
                TicketEntity.TicketStates = MyEnums.enTicketState.Submitted;
                TicketEntity.IsLocked = false;
                // ValidateTicket also swaps the client and ticket type objects for their ids
                // before the ticket is added.
                if (!ValidateTicket(TicketEntity))
                    throw new Exception("Invalid Ticket");


                var orderLocalNumber = ActLib.NextOrderNumber(TicketEntity.BranchId);
                int LocalIdCalculator = 1;

                foreach (Order order in TicketEntity.Orders)
                {
                    string errorDetail = "";
                    // This check runs while lines are still New, because IsMinimumModified passes
                    // Submitted lines without checking them.
                    if (!IsMinimumModified(order, ref errorDetail) == true)
                        throw new Exception(order.MenuItemName + " is not fully modified!\nAdd minimum modifiers from each modifier groups and try again..."
                            + (string.IsNullOrEmpty(errorDetail) ? "" : errorDetail));

                    order.LocalId = LocalIdCalculator;
                    LocalIdCalculator++;

                    OptimizeNewOrder(TicketEntity, order);
                    order.OrderNumber = orderLocalNumber;
                    order.OrderStates = MyEnums.enOrderState.Submitted;
                    order.OrderSubStates = MyEnums.enOrderSubState.Normal;
                }

                CalculateTotals(TicketEntity);

                foreach (Payment p in TicketEntity.Payments)
                {
                    p.DOB = TicketEntity.DOB;
                    p.BranchId = TicketEntity.BranchId;
                }

                decimal PaidAmount = TicketEntity.Payments.Sum(x => x.Amount);

                TicketEntity.TotalPaid = PaidAmount;
                TicketEntity.RemainingAmount = TicketEntity.TotalWithTax - PaidAmount;
                // Only an exact 0 closes the ticket. Paying more than the total leaves it
                // PartiallyPaid and open.
                if (TicketEntity.RemainingAmount == 0)
                {
                    TicketEntity.IsClosed = true;
                    TicketEntity.TicketPaymentStates = MyEnums.enTicketPaymentState.FullyPaid;
                }
                else if (PaidAmount > 0)
                {
                    TicketEntity.TicketPaymentStates = MyEnums.enTicketPaymentState.PartiallyPaid;
                    TicketEntity.IsClosed = false;
                }
                else
                {
                    TicketEntity.TicketPaymentStates = MyEnums.enTicketPaymentState.UnPaid;
                    TicketEntity.IsClosed = false;
                }

                TicketEntity.TicketNumber = ActLib.NextTicketNumber(TicketEntity.BranchId);
                TicketEntity.TicketNumberDOB = ActLib.NextTicketNumberDOB(TicketEntity.BranchId, TicketEntity.DOB);
                TicketEntity.TicketFullNumber = TicketEntity.TicketNumber.ToString();

                // Frees every ticket, open or closed, held by the same terminal id as the incoming
                // ticket.
                var heldTickets = db.TicketsList.Where(x => x.CurrentTerminalId == TicketEntity.CurrentTerminalId);
                if (heldTickets.Any())
                    foreach (var item in heldTickets)
                    {
                        item.CurrentTerminalId = 0;
                    }

                TicketEntity.CurrentTerminalId = 0;
                UpdateCashBookEntry(TicketEntity, UserId);

                if (TicketEntity.EntityId < 1 && TicketEntity.Entity != null)
                    TicketEntity.EntityId = TicketEntity.Entity.Id;
                TicketEntity.Entity = null;
                TicketEntity.RevenueCenter = null;
                TicketEntity.TicketType = null;



                GenerateQrCode(TicketEntity);



                // A ticket with no positive TotalAmount is not added to the context, although
                // tracked changes such as the released tickets are still saved.
                if (TicketEntity.TotalAmount > 0)
                    db.TicketsList.Add(TicketEntity);


                if (ApiOrderId > 0)
                {
                    ApiOrder apiOrder = db.ApiOrdersList.FirstOrDefault(x => x.Id == ApiOrderId);
                    if (apiOrder != null)
                    {
                        apiOrder.OrderSubState = MyEnums.enApiOrderSubState.TicketCreated;
                        db.Entry(apiOrder).State = EntityState.Modified;
                    }
                }
                try
                {
                    db.SaveChanges();

                    // The ticket's Id exists only after the first SaveChanges, so it is linked to
                    // the API order in a second save.
                    if (ApiOrderId > 0)
                    {
                        ApiOrder apiOrder = db.ApiOrdersList.FirstOrDefault(x => x.Id == ApiOrderId);
                        if (apiOrder != null)
                        {
                            apiOrder.TicketId = TicketEntity.Id;
                            db.Entry(apiOrder).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }


                }
                catch (Exception ex)
                {
                    // Reports the message two levels down, where the database error is usually
                    // found for update failures.
                    throw new Exception(ex.InnerException.InnerException.Message);
                }
                try
                {
                    // Any failure while updating the table is ignored, so the method still returns
                    // true once the ticket is saved.
                    Entity TicketTable = db.EntityList.Single(x => x.Id == TicketEntity.EntityId);
                    TicketEntity = null;
                    if (TicketTable != null)
                    {
                        TicketTable.Opened = false;
                        TicketTable.OpenedTermId = 0;
                        if (db.TicketsList.Where(x => x.EntityId == TicketTable.Id && x.IsClosed == false).ToList().Count > 0)
                            TicketTable.EntityState = MyEnums.enEntityState.Occupied;
                        else
                            TicketTable.EntityState = MyEnums.enEntityState.Available;
                        db.Entry(TicketTable).State = EntityState.Modified;
                        db.SaveChanges();

                    }
                }
                catch (Exception)
                {

                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a new ticket. It sets dates and the branch, checks minimum modifiers, prepares and
        /// numbers the lines, recomputes totals and payment state, and assigns or clears the
        /// voucher number. It then adds cash book rows and the QR code, inserts the ticket and
        /// marks any linked API order. Every failure is rethrown with the base exception's message.
        /// </summary>
        public bool SaveTicket(Ticket ticket,
                       int branchId,
                       int terminalId,
                       int userId,
                       int apiOrderId = 0)
        {
            DateTime now = DateTime.Now;
            // Stays null unless a voucher number is assigned. Commit and Dispose below are then
            // skipped.
            DbContextTransaction voucherTxn = null;

            try
            {
                // The latest business date by DOB, or the current time when none exists.
                var bDate = db.BusinessDatesList.OrderByDescending(x => x.DOB).FirstOrDefault();
                ticket.DOB = bDate?.DOB ?? now;

                ticket.LastUpdateTime = ticket.LastOrderDate =
                ticket.TransactionDate = ticket.LastPaymentDate = now;

                ticket.BranchId = branchId;
                ticket.TerminalId = terminalId;
                ticket.TicketStates = MyEnums.enTicketState.Submitted;
                ticket.IsLocked = false;

                if (!ValidateTicket(ticket))
                    throw new Exception("Invalid Ticket");

                // Every line saved in this call shares one order number from the branch counter.
                int orderLocalNo = ActLib.NextOrderNumber(ticket.BranchId);
                int localId = 1;

                foreach (Order o in ticket.Orders)
                {
                    string err = "";
                    // The minimum check runs before OptimizeNewOrder and before the state becomes
                    // Submitted. OptimizeNewOrder multiplies modifier quantities by the order
                    // quantity, which would let a half-filled group pass. IsMinimumModified also
                    // skips Submitted orders entirely.
                    if (!IsMinimumModified(o, ref err))
                        throw new Exception(o.MenuItemName + " is not fully modified! " + err);

                    // OptimizeNewOrder changes only New/Normal lines. The LocalId and state lines
                    // below apply to every line in the ticket.
                    OptimizeNewOrder(ticket, o);
                    o.LocalId = localId++;
                    o.OrderNumber = orderLocalNo;
                    o.OrderStates = MyEnums.enOrderState.Submitted;
                    o.OrderSubStates = MyEnums.enOrderSubState.Normal;
                }

                // Rebuilds each line's prices, discounts and tax and the ticket totals from
                // scratch. Any amounts sent in by the caller are replaced.
                CalculateTotals(ticket);

                decimal paid = ticket.Payments.Sum(x => x.Amount);
                ticket.TotalPaid = paid;
                ticket.RemainingAmount = ticket.TotalWithTax - paid;

                foreach (Payment p in ticket.Payments)
                {
                    p.DOB = ticket.DOB;
                    p.BranchId = ticket.BranchId;
                }

                // Overpayment also closes the ticket. For example, a total of 50 with 60 paid
                // leaves -10 and the ticket FullyPaid.
                if (ticket.RemainingAmount <= 0)
                {
                    ticket.IsClosed = true;
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.FullyPaid;
                }
                else if (paid > 0)
                {
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.PartiallyPaid;
                    ticket.IsClosed = false;
                }
                else
                {
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.UnPaid;
                    ticket.IsClosed = false;
                }

                ticket.TicketNumber = ActLib.NextTicketNumber(ticket.BranchId);
                ticket.TicketNumberDOB = ActLib.NextTicketNumberDOB(ticket.BranchId, ticket.DOB);
                ticket.TicketFullNumber = ticket.TicketNumber.ToString();

                // Only a closed ticket with a positive total and at least one line that is not
                // void gets a voucher number. The lock taken here stays held until the commit
                // after SaveChanges.
                if (IsReportableSale(ticket))
                {
                    voucherTxn = AssignVoucherNumber(ticket);
                }
                else
                {
                    ClearVoucherNumber(ticket);
                }

                // Any other open ticket held by this terminal is released, so at most this save
                // leaves the terminal free.
                var others = db.TicketsList
                               .Where(x => x.CurrentTerminalId == terminalId && !x.IsClosed);
                foreach (var t in others)
                    t.CurrentTerminalId = 0;

                ticket.CurrentTerminalId = 0;

                // The table id is kept, and the navigation objects are dropped before Add so only
                // the ticket's own graph is inserted.
                if (ticket.EntityId < 1 && ticket.Entity != null)
                    ticket.EntityId = ticket.Entity.Id;
                ticket.Entity = null;
                ticket.RevenueCenter = null;
                ticket.TicketType = null;

                // Runs after the ticket's DOB and branch are final, since each cash book row
                // copies them.
                UpdateCashBookEntry(ticket, userId);
                GenerateQrCode(ticket);

                // A ticket whose TotalAmount is 0 or less is not inserted. Other tracked changes,
                // such as the released terminals, are still saved.
                if (ticket.TotalAmount > 0)
                    db.TicketsList.Add(ticket);

                if (apiOrderId > 0)
                {
                    var ao = db.ApiOrdersList.FirstOrDefault(x => x.Id == apiOrderId);
                    if (ao != null)
                    {
                        ao.OrderSubState = MyEnums.enApiOrderSubState.TicketCreated;
                    }
                }

                // With a voucher transaction open, this write happens inside it, so the new
                // voucher number is stored before Commit releases the lock.
                db.SaveChanges();
                voucherTxn?.Commit();

                // The ticket's Id exists only after the save above, so the API order link needs a
                // second save.
                if (apiOrderId > 0)
                {
                    var ao = db.ApiOrdersList.FirstOrDefault(x => x.Id == apiOrderId);
                    if (ao != null)
                    {
                        ao.TicketId = ticket.Id;
                        db.SaveChanges();             
                    }
                }

                // Runs last, after the ticket is stored, so the open-ticket check on the table
                // includes it.
                UpdateTableStatus(ticket.EntityId);

                return true;
            }
            catch (Exception ex)
            {
                // Only the innermost exception's message is kept, which usually holds the database
                // error.
                throw new Exception(ex.GetBaseException().Message);
            }
            finally
            {
                // Disposing a transaction that was never committed rolls it back, together with
                // the ticket rows written inside it, and releases the lock.
                voucherTxn?.Dispose();
            }
        }

        /// <summary>
        /// Marks the table as not open on any terminal. Its state becomes Occupied while any ticket
        /// on it is still open, and Available otherwise. An unknown id changes nothing, and errors are
        /// ignored.
        /// </summary>
        private void UpdateTableStatus(int entityId)
        {
            try
            {
                var entity = db.EntityList.FirstOrDefault(x => x.Id == entityId);
                if (entity != null)
                {
                    entity.Opened = false;
                    entity.OpenedTermId = 0;

                    // Any open ticket on the table, including one just saved, keeps it Occupied.
                    bool hasOpen = db.TicketsList.Any(
                                     x => x.EntityId == entityId && !x.IsClosed);

                    entity.EntityState = hasOpen
                                       ? MyEnums.enEntityState.Occupied
                                       : MyEnums.enEntityState.Available;

                    db.SaveChanges();
                }
            }
            catch
            {
                // swallow any errors
            }
        }


        /// <summary>
        /// Older modify path. It prices New/Normal lines here before CalculateTotals runs and syncs
        /// compliments by LocalId and compliment id. It then appends new payments, saves, and
        /// updates the table in a second save.
        /// </summary>
        public bool ModifyTicketOld(Ticket TicketEntity, int UserId)
        {
            try
            {
                // Payments are loaded eagerly; the lines and compliments are read through the
                // ticket's navigation properties.
                Ticket ticket = db.TicketsList.Include(t => t.Payments)
                    .FirstOrDefault(x => x.Id == TicketEntity.Id);
                if (ticket == null)
                    return false;
                DateTime Now = DateTime.Now;

                ticket.LastUpdateTime = Now;
                ticket.TicketStates = MyEnums.enTicketState.Submitted;
                ticket.TicketTypeId = TicketEntity.TicketTypeId;
                ticket.OrderSourceId = TicketEntity.OrderSourceId;
                ticket.ClientId = TicketEntity.ClientId;
                ticket.IsClosed = TicketEntity.IsClosed;
                ticket.IsLocked = false;

                // Frees every ticket held by the incoming ticket's terminal id, whether open or
                // closed.
                var heldTickets = db.TicketsList.Where(x => x.CurrentTerminalId == TicketEntity.CurrentTerminalId);
                if (heldTickets.Any())
                    foreach (var item in heldTickets)
                    {
                        item.CurrentTerminalId = 0;
                    }

                ticket.CurrentTerminalId = 0;

                // LastOrderDate moves only when the edit brings at least one new normal line.
                if (TicketEntity.Orders.Count(x => x.OrderStates == MyEnums.enOrderState.New
                        && x.OrderSubStates == MyEnums.enOrderSubState.Normal) > 0)
                    ticket.LastOrderDate = Now;


                var orderLocalNumber = ActLib.NextOrderNumber(ticket.BranchId);
                // New lines continue after the highest LocalId already saved on the ticket.
                var OrderLocalIdCount = ticket.Orders.Max(x => x.LocalId) + 1;

                MenuItemPortion menuItemPortion;
                foreach (Order order in TicketEntity.Orders)
                {
                    if (order.OrderStates == MyEnums.enOrderState.New)
                    {
                        if (order.Note == null)
                            order.Note = "";


                        // Modifiers with quantity below 1 are dropped before OptimizeNewOrder
                        // scales the rest.
                        if (order.OrderSubStates == MyEnums.enOrderSubState.Normal)
                        {
                            //optomize the orders...
                            foreach (OrderModifier om in order.OrderModifiers.ToList())
                                if (om.Quantity < 1)
                                    order.OrderModifiers.Remove(om);

                            OptimizeNewOrder(TicketEntity, order);

                            menuItemPortion = db.menuItemPortionsList.Single(x => x.Id == order.MenuItemPortionId);
                            order.MenuItemId = menuItemPortion.MenuItemId;
                            order.MenuItemName = menuItemPortion.menuItem.ItemName;
                            order.MenuItemAltName = menuItemPortion.menuItem.SeconfName;
                            order.PortionName = menuItemPortion.PortionName;
                            order.PortionAltName = menuItemPortion.PortionAltName;
                            order.DOB = ticket.DOB;

                            // Provisional pricing. CalculateTotals below recomputes Price, Amount,
                            // Discount and tax for every line that is not void.
                            order.Price = order.OrderPrice + order.ModifierPrice;
                            order.Amount = order.Quantity * order.Price;
                            order.AmountAfterDiscount = order.Amount = order.Amount;

                            TaxResult taxResult = ActLib.CalculateTax(db.menuItemsList
                                .Where(x => x.Id == order.MenuItemId)
                                .SingleOrDefault().taxTemplate, order.AmountAfterDiscount);
                            order.Tax = taxResult.TaxAmount;
                            order.AmountWithoutTax = taxResult.AmountBeforeTax;
                            order.AmountWithTax = taxResult.AmountAfterTax;

                            order.OrderNumber = orderLocalNumber;
                            order.CreatedDateTime = Now;
                            order.LastUpdateDateTime = Now;
                            order.OrderStates = MyEnums.enOrderState.Submitted;
                            order.LocalId = OrderLocalIdCount;

                            OrderLocalIdCount++;
                            ticket.Orders.Add(order);
                            db.Entry(order).State = EntityState.Added;
                        }
                        else
                        {
                            // A line that is not New/Normal must already be saved on the ticket,
                            // otherwise Single throws.
                            Order o = ticket.Orders.Single(x => x.Id == order.Id);
                            o.OrderSubStates = order.OrderSubStates;
                            o.OrderStates = MyEnums.enOrderState.Submitted;
                            o.LastUpdateDateTime = Now;
                            o.Note = order.Note;
                            db.Entry(o).State = EntityState.Modified;
                        }
                    }
                }

                ICollection<TicketCompliment> exist_comp = ticket.TicketCompliments;
                ICollection<TicketCompliment> submitted_comp = TicketEntity.TicketCompliments;

                // Compliments are matched on the pair of line LocalId and compliment id. Saved
                // pairs that are missing from the incoming copy are deleted, matches are updated,
                // and new pairs are added.
                if (exist_comp != null && exist_comp.Count >= 1 || submitted_comp != null && submitted_comp.Count >= 1)
                {
                    List<TicketCompliment> RemComps = new List<TicketCompliment>();
                    foreach (TicketCompliment exist_comp_item in exist_comp)
                    {
                        try
                        {
                            TicketCompliment existance =
                                submitted_comp.FirstOrDefault(x => x.OrderLocalId == exist_comp_item.OrderLocalId && x.ComplimentId == exist_comp_item.ComplimentId);
                            if (existance == null)
                                RemComps.Add(exist_comp_item);
                            else
                            {
                                exist_comp_item.AppliedQty = existance.AppliedQty;
                                exist_comp_item.AppliedAmount = existance.AppliedAmount;
                                db.Entry(exist_comp_item).State = EntityState.Modified;
                            }

                        }
                        catch (Exception)
                        {
                            throw;
                        }

                    }
                    foreach (TicketCompliment compliment_item in RemComps)
                    {
                        db.TicketComplimentsList.Remove(compliment_item);
                    }

                    foreach (TicketCompliment current_comp in submitted_comp)
                    {
                        var exis = exist_comp.FirstOrDefault(x => x.OrderLocalId == current_comp.OrderLocalId
                            && x.ComplimentId == current_comp.ComplimentId);
                        if (exis == null)
                        {
                            ticket.TicketCompliments.Add(current_comp);
                            db.Entry(current_comp).State = EntityState.Added;
                        }
                    }
                }

                // Only payments with Id 0 are new; existing payments are never changed or removed
                // here.
                foreach (Payment p in TicketEntity.Payments)
                {
                    if (p.Id == 0)
                    {
                        p.TicketId = TicketEntity.Id;
                        p.BranchId = TicketEntity.BranchId;
                        ticket.Payments.Add(p);
                        db.Entry(p).State = EntityState.Added;
                    }
                }

                CalculateTotals(ticket);

                // Runs before the new payments are saved, because it creates cash book rows only
                // for payments whose Id is 0 or less.
                UpdateCashBookEntry(ticket, UserId);

                ticket.TotalPaid = ticket.Payments.Sum(x => x.Amount);
                ticket.RemainingAmount = ticket.TotalWithTax - ticket.TotalPaid;
                // As in SaveTicketOld, only an exact 0 remaining closes the ticket.
                if (ticket.RemainingAmount == 0)
                {
                    ticket.IsClosed = true;
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.FullyPaid;
                }
                else if (ticket.TotalPaid > 0)
                {
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.PartiallyPaid;
                    ticket.IsClosed = false;
                }
                else
                {
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.UnPaid;
                    ticket.IsClosed = false;
                }

                GenerateQrCode(ticket);

                try
                {
                    db.SaveChanges();
                }
                catch (Exception saveEx)
                {
                    throw new Exception(saveEx.Message);
                }


                // The table is found through the incoming ticket's EntityId and must exist, or
                // Single throws.
                Entity TicketTable = db.EntityList.Single(x => x.Id == TicketEntity.EntityId);

                TicketEntity = null;
                TicketTable.Opened = false;
                TicketTable.OpenedTermId = 0;
                if (db.TicketsList.Where(x => x.EntityId == TicketTable.Id && x.IsClosed == false).ToList().Count > 0)
                    TicketTable.EntityState = MyEnums.enEntityState.Occupied;
                else
                    TicketTable.EntityState = MyEnums.enEntityState.Available;
                db.Entry(TicketTable).State = EntityState.Modified;
                db.Entry(ticket).State = EntityState.Modified;
                db.SaveChanges();
                return true;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// Applies an edited copy from the till onto the saved ticket. Incoming lines not in the
        /// New state are ignored. New/Normal lines are inserted as new. Lines with
        /// SplitFromOrderId are partial voids. Any other line updates the saved line with the same
        /// Id. Payments are only ever appended.
        /// </summary>
        public bool ModifyTicket(Ticket ticketEntity, int userId)
        {
            DbContextTransaction voucherTxn = null;
            try
            {
                // STEP 1: Read the authoritative ticket (with collections needed for logic)
                var ticket = db.TicketsList
                               .Include(t => t.Payments)
                               .Include(t => t.Orders)
                               .Include(t => t.TicketCompliments)
                               .FirstOrDefault(t => t.Id == ticketEntity.Id);
                // An unknown ticket Id returns false without changing anything.
                if (ticket == null) return false;

                DateTime now = DateTime.Now;

                // STEP 2: Update simple header fields
                ticket.LastUpdateTime = now;
                ticket.TicketStates = MyEnums.enTicketState.Submitted;
                ticket.TicketTypeId = ticketEntity.TicketTypeId;
                ticket.OrderSourceId = ticketEntity.OrderSourceId;
                ticket.ClientId = ticketEntity.ClientId;
                ticket.IsClosed = ticketEntity.IsClosed;
                ticket.IsLocked = false;
                // A ticket saved without a number gets one on its first modify; an existing number
                // is never replaced.
                if (ticket.TicketNumber < 1)
                {
                    ticket.TicketNumber = ActLib.NextTicketNumber(ticket.BranchId);
                    ticket.TicketNumberDOB = ActLib.NextTicketNumberDOB(ticket.BranchId, ticket.DOB);
                    ticket.TicketFullNumber = ticket.TicketNumber.ToString();
                }

                // Clear terminal locks on others
                foreach (var t in db.TicketsList.Where(t => t.CurrentTerminalId == ticketEntity.CurrentTerminalId && !t.IsClosed))
                    t.CurrentTerminalId = 0;

                // The edited ticket itself is always released from its terminal.
                ticket.CurrentTerminalId = 0;

                // STEP 3: Order handling
                int nextOrderNumber = ActLib.NextOrderNumber(ticket.BranchId);
                int nextLocalId = (ticket.Orders.Any() ? ticket.Orders.Max(o => o.LocalId) : 0) + 1;

                foreach (var incomingOrder in ticketEntity.Orders)
                {
                    // Lines already in Submitted are stored as they are and are not rewritten
                    // from the incoming copy.
                    if (incomingOrder.OrderStates != MyEnums.enOrderState.New)
                        continue;

                    // The branches are checked in order: New/Normal is an insert, then a positive
                    // SplitFromOrderId is a partial void, and anything else is a state change on a
                    // saved line.
                    if (incomingOrder.OrderSubStates == MyEnums.enOrderSubState.Normal)
                    {
                        // Remove any zero-qty modifiers
                        incomingOrder.OrderModifiers = incomingOrder.OrderModifiers
                                                             .Where(om => om.Quantity >= 1)
                                                             .ToList();

                        // Runs after the zero-quantity filter, so only real modifiers are scaled
                        // by the line quantity.
                        OptimizeNewOrder(ticket, incomingOrder);

                        // The names are read again with the menu item included. A missing portion
                        // keeps the names that OptimizeNewOrder already set.
                        var menuItemPortion = db.menuItemPortionsList.Include(m => m.menuItem)
                                                .FirstOrDefault(x => x.Id == incomingOrder.MenuItemPortionId);
                        if (menuItemPortion != null)
                        {
                            incomingOrder.MenuItemId = menuItemPortion.MenuItemId;
                            incomingOrder.MenuItemName = menuItemPortion.menuItem.ItemName;
                            incomingOrder.PortionName = menuItemPortion.PortionName;
                        }

                        incomingOrder.DOB = ticket.DOB;
                        incomingOrder.OrderNumber = nextOrderNumber;
                        incomingOrder.CreatedDateTime = now;
                        incomingOrder.LastUpdateDateTime = now;
                        incomingOrder.OrderStates = MyEnums.enOrderState.Submitted;
                        // The number is taken after any void splits earlier in the loop, since
                        // both use the same counter.
                        incomingOrder.LocalId = nextLocalId++;

                        // Added to the loaded ticket's collection, so it is inserted with the
                        // ticket's Id on save.
                        ticket.Orders.Add(incomingOrder);
                    }
                    else if (incomingOrder.SplitFromOrderId > 0)
                    {
                        VoidPartOfSavedOrder(ticket, incomingOrder, now, ref nextLocalId);
                    }
                    else
                    {
                        // An Id that is not among the saved lines is ignored.
                        var existing = ticket.Orders.FirstOrDefault(x => x.Id == incomingOrder.Id);
                        if (existing != null)
                        {
                            existing.OrderSubStates = incomingOrder.OrderSubStates;
                            existing.OrderStates = MyEnums.enOrderState.Submitted;
                            existing.LastUpdateDateTime = now;
                            existing.Note = incomingOrder.Note;
                        }
                    }
                }

                // STEP 4: Compliments (delete/update/insert explicitly)
                var existingComps = ticket.TicketCompliments.ToList();
                // Compliments are keyed by the pair of line LocalId and compliment id; a pair may
                // appear only once per ticket for this matching to hold.
                var submittedComps = ticketEntity.TicketCompliments.ToList();

                // Deletes
                foreach (var eComp in existingComps
                             .Where(s => !submittedComps.Any(c => c.OrderLocalId == s.OrderLocalId && c.ComplimentId == s.ComplimentId)))
                    db.TicketComplimentsList.Remove(eComp);

                // Updates or inserts
                foreach (var currentComp in submittedComps)
                {
                    // For example, an incoming compliment for LocalId 2 and compliment 7 updates
                    // the saved pair (2, 7) in place. A pair (5, 7) with no saved match is added.
                    var match = ticket.TicketCompliments.FirstOrDefault(x => x.OrderLocalId == currentComp.OrderLocalId && x.ComplimentId == currentComp.ComplimentId);
                    if (match == null)
                    {
                        ticket.TicketCompliments.Add(currentComp);
                    }
                    else
                    {
                        match.AppliedQty = currentComp.AppliedQty;
                        match.AppliedAmount = currentComp.AppliedAmount;
                    }
                }

                // STEP 5: Payments (insert only)
                foreach (var p in ticketEntity.Payments.Where(p => p.Id == 0))
                {
                    p.TicketId = ticket.Id;
                    p.BranchId = ticket.BranchId;
                    p.DOB = ticket.DOB;
                    ticket.Payments.Add(p);
                }

                // STEP 6: Totals / cashbook
                CalculateTotals(ticket);
                // Cash book rows are created only for payments with Id 0 or less, which at this
                // point are exactly the ones appended above.
                UpdateCashBookEntry(ticket, userId);

                // Paid is summed after the new payments are appended, so they count toward the
                // remaining amount.
                decimal paid = ticket.Payments.Sum(x => x.Amount);
                ticket.TotalPaid = paid;
                ticket.RemainingAmount = ticket.TotalWithTax - paid;
                // Overpayment also closes the ticket, with a negative remaining amount.
                if (ticket.RemainingAmount <= 0)
                {
                    ticket.IsClosed = true;
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.FullyPaid;
                }
                else if (paid > 0)
                {
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.PartiallyPaid;
                    ticket.IsClosed = false;
                }
                else
                {
                    ticket.TicketPaymentStates = MyEnums.enTicketPaymentState.UnPaid;
                    ticket.IsClosed = false;
                }

                if (IsReportableSale(ticket))
                {
                    // A ticket keeps the voucher number it already has; only a ticket without one
                    // enters the lock.
                    if (ticket.VchNo < 1)
                    {
                        voucherTxn = AssignVoucherNumber(ticket);
                    }
                }
                else if (ticket.IsClosed)
                {
                    // A closed ticket that is not reportable, such as one with every line void,
                    // loses its voucher number. An open ticket keeps whatever it had.
                    ClearVoucherNumber(ticket);
                }

                // Rebuilt on every modify so the code always carries the current totals.
                GenerateQrCode(ticket);

                // FINAL SAVE
                db.SaveChanges();
                // The commit comes after SaveChanges, so the lock is held until the new voucher
                // number is stored.
                voucherTxn?.Commit();

                // Entity flags
                UpdateTableStatus(ticketEntity.EntityId);

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.GetBaseException().Message);
            }
            finally
            {
                voucherTxn?.Dispose();
            }
        }

        /// <summary>
        /// Gives the ticket the next voucher number for its branch while holding an exclusive,
        /// per-branch application lock ("CalmeVia.VchNo." plus the branch id). The lock belongs to the
        /// returned transaction, so it is held until the caller commits or disposes it. The caller
        /// must call SaveChanges before that, so that no other till can read the same MAX()+1
        /// before this number is in the table. On any failure the transaction is disposed here and
        /// the exception is rethrown.
        /// </summary>
        private DbContextTransaction AssignVoucherNumber(Ticket ticket)
        {
            // Begin a transaction to hold the lock until we add the ticket to the context
            var txn = db.Database.BeginTransaction();
            // Both queries run on the connection of the open transaction, so the lock applies to
            // the read of MAX().
            try
            {
                // Acquire exclusive, transaction-scoped application lock
                var res = db.Database.SqlQuery<int>(
                    "DECLARE @r int; EXEC @r = sp_getapplock " +
                    "@Resource = @name, " +
                    "@LockMode = 'Exclusive', " +
                    "@LockOwner = 'Transaction', " +
                    "@LockTimeout = 15000; SELECT @r;",
                    new SqlParameter("@name", "CalmeVia.VchNo." + ticket.BranchId)).Single();

                // sp_getapplock returns a negative code when the lock is not granted within the
                // 15000 ms timeout.
                if (res < 0) throw new Exception("Another till is saving a ticket. The ticket is not saved, please try again.");

                // compute MAX()+1
                var nextVch = db.Database.SqlQuery<int>(
                    "SELECT ISNULL(MAX(VchNo), 0) + 1 FROM TblTickets WHERE BranchId = @branch",
                    new SqlParameter("@branch", ticket.BranchId)).Single();

                // A result of 1 means the branch has no voucher number yet, so the starting value
                // comes from ActLib instead.
                if (nextVch == 1)
                {
                    nextVch = ActLib.NextVoucherData(ticket.BranchId).Item1;
                }

                // A number below 1 is refused before the ticket is changed.
                if (nextVch < 1) throw new Exception("Could not get the next voucher number. The ticket is not saved, please try again.");
                
                ticket.VchNo = nextVch;
                // For example, voucher 42 gives the full number "S-42".
                ticket.FullVchNo = string.Format("S-{0}", nextVch);
                return txn;
            }
            catch
            {
                // On failure the transaction is closed here so that the lock is not left held; the
                // caller never receives it.
                txn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds the invoice QR text as TLV records for seller name, tax number, invoice date,
        /// total with tax and tax amount, then encodes them as Base64. The date is the business
        /// date written in ISO form with a literal Z suffix and no time zone conversion. Invariant
        /// culture keeps a dot as the decimal separator, so 115.50 is never written as 115,50.
        /// </summary>
        private void GenerateQrCode(Ticket ticket)
        {
            // The first company row supplies the seller name and tax number. With no company the
            // method throws, even before the ticket is checked.
            var company = db.CompaniesList.FirstOrDefault();
            if (company == null) throw new Exception("Invalid company Data...");
            if (ticket == null) return;

            string qrCodeText = eInvoice.GenerateQrCode
                .FromArray(new DynTLV[]
                   {
                   new Seller(company.RegistrationName),
                   new TaxNumber(company.TRN),
                   new InvoiceDate(ticket.DOB.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture)),
                   new InvoiceTotalAmount(ticket.TotalWithTax.ToString(CultureInfo.InvariantCulture)),
                   new InvoiceTaxAmount(ticket.TotalTax.ToString(CultureInfo.InvariantCulture))
                   })
                .ToBase64();

            ticket.QrCode = qrCodeText;
        }

        /// <summary>
        /// A reportable sale is a closed ticket with a positive total and at least one line that is
        /// not void. For example, a closed ticket whose lines are all void returns false.
        /// </summary>
        public static bool IsReportableSale(Ticket ticket)
        {
            return ticket != null
                && ticket.IsClosed
                && ticket.TotalWithTax > 0
                && ticket.Orders != null
                && ticket.Orders.Any(o => o.OrderSubStates != MyEnums.enOrderSubState.Void);
        }

        /// <summary>
        /// Only the ticket object is changed; the caller's later SaveChanges stores the cleared
        /// values.
        /// </summary>
        public static void ClearVoucherNumber(Ticket ticket)
        {
            ticket.VchNo = 0;
            ticket.FullVchNo = null;            
        }

        /// <summary>
        /// Replaces the client and ticket type objects with their ids, then checks that the ticket
        /// type and branch exist. A failed check throws with a short message.
        /// </summary>
        private bool ValidateTicket(Ticket TicketEntity)
        {
            // The client object is always set to null, so only ClientId links the ticket to a
            // client after this point.
            if (TicketEntity.Client != null)
                TicketEntity.ClientId = TicketEntity.Client.Id;
            TicketEntity.Client = null;

            // A missing type id is taken from the type object when there is one.
            if (TicketEntity.TicketTypeId < 1 && TicketEntity.TicketType != null)
                TicketEntity.TicketTypeId = TicketEntity.TicketType.Id;

            if (db.TicketTypesList.Where(x => x.Id == TicketEntity.TicketTypeId).Count() < 1)
                throw new Exception("Invalid Ticket Type");
            TicketEntity.TicketType = null;

            if (db.BranchsList.Where(x => x.Id == TicketEntity.BranchId).Count() < 1)
                throw new Exception("Invalid Branch");
            return true;
        }

        /// <summary>
        /// Adds one CashIn row to the ticket for each payment with Id 0 or less, copying the
        /// payment's amount, date and mode. For example, new payments of 20 and 30 give two rows
        /// with values 20 and 30. Saved payments produce nothing, so the method does not duplicate
        /// rows on later calls.
        /// </summary>
        private void UpdateCashBookEntry(Ticket TicketEntity, int UserId)
        {
            foreach (Payment p in TicketEntity.Payments)
            {
                if (p.Id <= 0)
                {
                    CashBook c = new CashBook();
                    c.TicketId = TicketEntity.Id;
                    c.CashFlow = MyEnums.enCashFlow.CashIn;
                    c.IsOpeningBank = false;
                    c.UserId = UserId;
                    c.DOB = TicketEntity.DOB;
                    c.Date = p.Date;
                    c.Amount = p.Amount;
                    c.BranchId = TicketEntity.BranchId;
                    c.TerminalId = TicketEntity.TerminalId;
                    c.PaymentModeId = p.PaymentModeId;
                    c.IncreaseValue = 1;
                    c.Value = p.Amount;
                    c.Note = "Ticket Payment";
                    TicketEntity.CashBookEntries.Add(c);
                }
            }
        }

        /// <summary>
        /// Sums the quantities of the modifiers in this group and compares the sum with the group's
        /// Min. With Min 2, two modifiers of quantity 1 pass and a single one fails. A null group
        /// always passes.
        /// </summary>
        public bool IsSingleGroupFullyModified(ModifierGroup modifierGroup, List<OrderModifier> OrderModifiers)
        {
            if (modifierGroup == null)
                return true;
            int ModifierCount = OrderModifiers.Where(x => x.ModifierGroupId == modifierGroup.Id).Sum(x => x.Quantity);
            if (ModifierCount < modifierGroup.Min)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Looks the group up in StaticData. An id below 1 passes, and an id not found there
        /// becomes null and passes as well.
        /// </summary>
        public bool IsSingleGroupFullyModified(int ModifierGroupId, List<OrderModifier> OrderModifiers)
        {
            if (ModifierGroupId < 1)
                return true;
            ModifierGroup modifierGroup = StaticData.modifierGroups.FirstOrDefault(x => x.Id == ModifierGroupId);

            return IsSingleGroupFullyModified(modifierGroup, OrderModifiers);
        }
        /// <summary>
        /// Passes when the ticket is null or has no lines; otherwise every line must pass its own
        /// check.
        /// </summary>
        public bool IsMinimumModified(Ticket ticket)
        {
            if (ticket == null)
                return true;
            if (ticket.Orders == null || ticket.Orders.Count <= 0)
                return true;

            foreach (Order order in ticket.Orders)
            {
                string ErrorDetail = "";
                if (!IsMinimumModified(order, ref ErrorDetail))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Checks only lines that are not yet Submitted. The line's own portion groups are checked
        /// first, then each modifier's nested groups. Lines with no modifier list or an unknown
        /// portion pass. ErrorDetail is not written.
        /// </summary>
        public bool IsMinimumModified(Order order, ref string ErrorDetail)
        {
            //Consider only while adding new orders, not when following operations
            // 1.modify quantity
            // 2.modify individual modifiers 
            if (order == null) return true;
            if (order.OrderStates == MyEnums.enOrderState.Submitted) return true; //editing older order, exit here
            if (order.OrderModifiers == null) return true;//no modifiers
            // The line's portion decides which modifier groups are required.
            MenuItemPortion mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == order.MenuItemPortionId);
            if (mip == null) return true; //wrong portion itemid or item Id 

            if (!IsMinimumModified(mip, order.OrderModifiers.ToList()))
                return false;

            // Each chosen modifier may itself require child modifiers, which are checked
            // recursively.
            foreach (OrderModifier orderModifier in order.OrderModifiers)
            {
                if (orderModifier != null)
                {
                    if (!IsMinimumModified(orderModifier))
                    {

                        return false;
                    }

                }
            }
            return true;
        }
        /// <summary>
        /// Checks a modifier's children against the groups of the modifier's own portion, and then
        /// checks each child's children in turn.
        /// </summary>
        public bool IsMinimumModified(OrderModifier orderModifier)
        {
            if (orderModifier == null) return true;
            if (orderModifier.ChildOrdereModifiers == null) return true;

            MenuItemPortion mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == orderModifier.MenuItemPortionId);
            if (mip == null) return true; //wrong portion itemid or item Id             

            if (!IsMinimumModified(mip, orderModifier.ChildOrdereModifiers.ToList()))
                return false;

            foreach (OrderModifier om in orderModifier.ChildOrdereModifiers)
            {
                if (om != null)
                {
                    if (!IsMinimumModified(om))

                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks up to nine group slots on the portion. A slot of 0 or less is skipped, and the
        /// first group below its Min ends the check with false.
        /// </summary>
        public bool IsMinimumModified(MenuItemPortion menuItemPortion, List<OrderModifier> orderModifiers)
        {
            if (menuItemPortion == null) return true;
            if (orderModifiers == null) return true;//dont have modifiers... so pass
            if (menuItemPortion.ModifierGroupId1 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId1, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId2 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId2, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId3 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId3, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId4 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId4, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId5 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId5, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId6 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId6, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId7 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId7, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId8 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId8, orderModifiers) == false) return false;
            if (menuItemPortion.ModifierGroupId9 > 0) if (IsSingleGroupFullyModified(menuItemPortion.ModifierGroupId9, orderModifiers) == false) return false;
            return true;
        }

        /// <summary>
        /// Rebuilds each line that is not void. ModifierPrice is the sum of every modifier's Price
        /// at every level, Price is OrderPrice plus that sum, and Amount is Price times Quantity.
        /// Discount is the sum of the line's compliments, and tax comes from the item. For example,
        /// OrderPrice 10 with modifiers priced 2 and 1, quantity 3 and a 5 compliment gives Price
        /// 13, Amount 39 and 34 after discount. Void lines keep their stored amounts but are not
        /// counted.
        /// </summary>
        public void CalculateTotals(Ticket TicketModel)
        {
            if (TicketModel == null)
                return;

            // Totals are reset first, so repeated calls give the same result and never add to
            // earlier figures.
            TicketModel.TotalAmount = 0;
            TicketModel.TotalDiscount = 0;
            TicketModel.TotalAfterDiscount = 0;
            TicketModel.TotalTax = 0;
            TicketModel.TotalWithoutTax = 0;
            TicketModel.TotalWithTax = 0;
            TicketModel.TotalPaid = 0;
            TicketModel.RemainingAmount = 0;
            // A ticket with no lines ends with every total at 0.
            if (TicketModel.Orders == null || TicketModel.Orders.Count() < 1)
                return;
            foreach (Order orderEntity in TicketModel.Orders)
            {
                if (orderEntity.OrderSubStates != MyEnums.enOrderSubState.Void)
                {
                    // Must be reset for each line, because the field keeps its value between
                    // calls.
                    OrderModifierPriceTotal = 0;
                    if (orderEntity.OrderModifiers != null)
                        GetOrderModifierPriceTotal(orderEntity.OrderModifiers.ToList());
                    orderEntity.ModifierPrice = OrderModifierPriceTotal;

                    orderEntity.Price = orderEntity.OrderPrice + orderEntity.ModifierPrice;
                    // Modifier prices are counted once per item and multiplied only by the line
                    // quantity, whatever each modifier's own quantity is.
                    orderEntity.Amount = orderEntity.Price * orderEntity.Quantity;

                    // Compliments are linked to the line only through its LocalId, so LocalIds
                    // must be final before this runs.
                    orderEntity.Discount = TicketModel.TicketCompliments.Where(x => x.OrderLocalId == orderEntity.LocalId)
                        .Sum(x => x.AppliedAmount);
                    orderEntity.AmountAfterDiscount = orderEntity.Amount - orderEntity.Discount;

                    // The tax is computed on the discounted amount, so a compliment lowers the tax
                    // as well.
                    TaxObject taxObject = StaticFunctions.GetTaxOfItem(orderEntity.MenuItemId, orderEntity.AmountAfterDiscount);
                    orderEntity.Tax = taxObject.TaxAmount;
                    orderEntity.AmountWithoutTax = taxObject.AmountBeforeTax;
                    orderEntity.AmountWithTax = taxObject.AmountAfterTax;

                    TicketModel.TotalAmount += orderEntity.Amount;
                    TicketModel.TotalDiscount += orderEntity.Discount;
                    TicketModel.TotalAfterDiscount += orderEntity.AmountAfterDiscount;
                    TicketModel.TotalTax += orderEntity.Tax;
                    TicketModel.TotalWithoutTax += orderEntity.AmountWithoutTax;
                    TicketModel.TotalWithTax += orderEntity.AmountWithTax;
                }
            }

            // With no payments, TotalPaid stays at the 0 set above.
            if (TicketModel.Payments.Count > 0)
                TicketModel.TotalPaid = TicketModel.Payments.Sum(x => x.Amount);

            // Only TotalWithTax is rounded to 2 places, so the remaining amount is based on the
            // rounded figure while the other totals keep full precision.
            TicketModel.TotalWithTax = Math.Round(TicketModel.TotalWithTax, 2);

            TicketModel.RemainingAmount = TicketModel.TotalWithTax - TicketModel.TotalPaid;
        }
        /// <summary>
        /// Adds each modifier's Price, and recursively its children's, to the shared field.
        /// Quantity plays no part in this sum.
        /// </summary>
        private void GetOrderModifierPriceTotal(List<OrderModifier> orderModifiers)
        {
            foreach (OrderModifier om in orderModifiers)
            {
                OrderModifierPriceTotal += om.Price;
                if (om.ChildOrdereModifiers != null)
                    GetOrderModifierPriceTotal(om.ChildOrdereModifiers.ToList());
            }
        }

        /// <summary>
        /// Frees the ticket's table. With no open tickets on it, the table is marked Available.
        /// Otherwise open tickets with no lines, or with a total of 0 or less, are closed and lose
        /// their voucher number. The entity must exist, or Single throws.
        /// </summary>
        public void ReleaseEntityFromTicket(Ticket TicketModel)
        {
            // Falls back to the entity object's Id when the ticket carries only the object.
            if (TicketModel.EntityId < 1 && TicketModel.Entity != null)
                TicketModel.EntityId = TicketModel.Entity.Id;

            if (TicketModel.EntityId > 0)
            {
                Entity TicketTable = db.EntityList.Single(x => x.Id == TicketModel.EntityId);
                TicketTable.Opened = false;
                TicketTable.OpenedTermId = 0;
                var models = db.TicketsList.Where(x => x.EntityId == TicketModel.EntityId && x.IsClosed == false).ToList();
                if (models.Count() < 1)
                {
                    TicketTable.EntityState = MyEnums.enEntityState.Available;
                }
                else
                {
                    foreach (var model in models)
                    {
                        // A ticket with no lines is emptied by CloseEmptyTicket, which does not
                        // touch the voucher number, so that number is cleared here.
                        if (model.Orders.Count() < 1)
                        {
                            CloseEmptyTicket(model);
                            ClearVoucherNumber(model);
                            db.Entry(model).State = EntityState.Modified;
                        }
                        else if (model.TotalAmount <= 0)
                        {
                            // A ticket that has lines but no positive total is closed with its
                            // totals left as they are.
                            model.IsClosed = true;
                            ClearVoucherNumber(model);
                            db.Entry(model).State = EntityState.Modified;
                        }
                    }
                }
                db.Entry(TicketTable).State = EntityState.Modified;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Marks the table as open on this terminal (Opened, OpenedTermId, sub-state Locked) and
        /// saves it at once, so other terminals see it taken. The table is read again by its Id.
        /// </summary>
        public void LockTable(Entity entity, int terminalId)
        {
            SetTableLock(entity, true, terminalId, MyEnums.enEntitySubState.Locked);
        }

        /// <summary>
        /// Frees a table taken by LockTable: not opened, no terminal, sub-state Free.
        /// </summary>
        public void UnLockTable(Entity entity)
        {
            SetTableLock(entity, false, 0, MyEnums.enEntitySubState.Free);
        }

        /// <summary>
        /// Reads the table fresh in its own context and writes the same values to both that row and
        /// the caller's object, so the caller's copy matches what was saved. A null entity or an
        /// unknown Id does nothing.
        /// </summary>
        private static void SetTableLock(Entity entity, bool opened, int terminalId, MyEnums.enEntitySubState subState)
        {
            if (entity == null) return;
            using (var ctx = new DataContext())
            {
                Entity table = ctx.EntityList.FirstOrDefault(x => x.Id == entity.Id);
                if (table == null) return;
                // The chained assignments update the caller's entity as well, even though only the
                // fresh row is saved.
                table.Opened = entity.Opened = opened;
                table.OpenedTermId = entity.OpenedTermId = terminalId;
                table.EntitySubState = entity.EntitySubState = subState;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Zeroes every total, including TotalPaid, marks the ticket closed and fully paid, unlocks
        /// it and frees its terminal. It neither saves nor changes the voucher number, so callers
        /// clear that separately when needed.
        /// </summary>
        public static void CloseEmptyTicket(Ticket t)
        {
            if (t == null) return;

            t.TotalAmount = 0m;
            t.TotalDiscount = 0m;
            t.TotalAfterDiscount = 0m;
            t.TotalTax = 0m;
            t.TotalWithoutTax = 0m;
            t.TotalWithTax = 0m;
            t.TotalPaid = 0m;
            t.RemainingAmount = 0m;

            t.TicketPaymentStates = MyEnums.enTicketPaymentState.FullyPaid;
            t.IsClosed = true;
            t.IsLocked = false;
            t.CurrentTerminalId = 0;
            t.LastUpdateTime = DateTime.Now;
        }
    }
}
