/*
 * Closes a business day and opens the next, and returns the open business date or creates one when
 * none is open. `EndOfDay` rejects the close if the date is unknown, already closed, in the
 * future, or has open or underpaid tickets. It then validates the terminal's branch. Optionally,
 * driven by an INI flag, it posts one consumption voucher of recipe ingredients for the day.
 * Finally it closes the date and adds the next one. Stock quantities come from
 * `CalculateDOBConsumptionFromRecipe` in `EndOfDay`, and from per-order expansion through
 * `PortionToTranDetail` in `EndOfDayOld`. Both close methods queue every change and write them
 * with one `SaveChangesAsync` at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Models = EvvaTra.Domain.Models;

namespace EvvaTra.Domain.Actions
{

    /// <summary>
    /// Business-day operations built on `ActionLibrary`. One instance holds one shared
    /// `DataContext` and one `query` string, which its methods reuse.
    /// </summary>
    public class ActionCommon : ActionLibrary
    {
        /// <summary>
        /// Context shared by `EndOfDay` and `CalculateDOBConsumptionFromRecipe`. The consumption
        /// read and the final save of the close therefore run against the same tracked entities. It
        /// lives as long as this instance.
        /// </summary>
        private DataContext db = new DataContext();
        /// <summary>
        /// Holds the SQL text of the most recent raw query. It is overwritten by each method that
        /// builds one, so its value only matters just before the call that uses it.
        /// </summary>
        private string query = "";

        /// <summary>
        /// Returns the first business date whose `IsClosed` is false, whatever its branch. The
        /// three arguments are only used when a new date must be created.
        /// </summary>
        public Models.Ticket.BusinessDate GetCurrentBusinessDate(int BranchId, int TerminalId, string UserName)
        {
            // Uses a context of its own, so the insert below is saved independently of any pending
            // changes on the shared field.
            DataContext db = new DataContext();
            Models.Ticket.BusinessDate data = db.BusinessDatesList.Where(x => x.IsClosed == false).FirstOrDefault();
            if (data == null)
            {
                // With no open date, a new one is opened for the current moment. Its `DOB` keeps
                // the time of day, not just the date.
                DateTime dtNow = DateTime.Now;

                Models.Ticket.BusinessDate newBusinessDate = new Models.Ticket.BusinessDate
                {
                    DOB = dtNow,
                    IsClosed = false,
                    BranchId = BranchId,
                    OpenDateTime = DateTime.Now,
                    OpenedTerminalId = TerminalId,
                    OpenNote = "",
                    OpenedUserName = UserName
                };
                db.BusinessDatesList.Add(newBusinessDate);
                // Saved at once, so the new date exists for the next caller even if nothing else
                // is saved later.
                db.SaveChanges();
                return newBusinessDate;
            }
            else { return data; }
        }
        /// <summary>
        /// Validates, optionally posts recipe consumption, closes the business date for `DOB` and,
        /// when `OpenNextDay` is true, adds the following date. Each check throws an `Exception`
        /// with a user-facing message. Nothing queued on the shared context is saved when a check
        /// fails. `FeedBackAction` may be null; each progress message is skipped in that case.
        /// </summary>
        public async Task<bool> EndOfDay(Action<string> FeedBackAction, DateTime DOB, int TerminalId, string UserName, string Note, bool OpenNextDay = true)
        {
            if (FeedBackAction != null) { FeedBackAction("Initializing..."); }

            #region Varification
            // Matches on year, month and day only, so any time of day in `DOB` finds the stored
            // date.
            Models.Ticket.BusinessDate bData = db.BusinessDatesList.Where(x => x.DOB.Year == DOB.Year && x.DOB.Month == DOB.Month && x.DOB.Day == DOB.Day).FirstOrDefault();


            if (bData == null)
            {
                throw new Exception("Invalid Business Date");
            }
            if (bData.IsClosed)
            {
                throw new Exception("Business Date Already Closed");
            }
            // A future date is refused. For example, a `DOB` one day after today throws here even
            // when the business date exists and is open.
            if (DOB.Date > (DateTime.Now.Date))
            {
                throw new Exception("DOB: '" + (DOB).ToShortDateString() + "' exeeding current date " + DateTime.Now.ToShortDateString());
            }

            if (FeedBackAction != null) { FeedBackAction("Varifying Tickets..."); }
            // Any unclosed ticket on the same calendar day blocks the close, and the first one's
            // number is reported.
            var openTickets = db.TicketsList.Where(x => (x.DOB.Year == (DOB).Year && x.DOB.Month == (DOB).Month && x.DOB.Day == (DOB).Day) && x.IsClosed == false);
            if (openTickets.Any())
            {
                throw new Exception("Unable to process end of day!\nTicket number " + openTickets.FirstOrDefault().TicketNumber + " not closed");
            }



            //Data Preapration
            query = "SELECT Id FROM (SELECT TblTickets.Id,TblTickets.TotalWithTax,SUM(TblPayments.Amount) TotalPaid FROM TblTickets LEFT JOIN TblPayments ON TblPayments.TicketId=TblTickets.Id WHERE TblTickets.TotalWithTax!=0 AND CONVERT(Date,TblTickets.DOB)=@p0 GROUP BY TblTickets.Id,TotalWithTax HAVING TblTickets.TotalWithTax!=SUM(TblPayments.Amount) OR SUM(TblPayments.Amount) IS NULL) TblNonPaidTickets";
            // Lists tickets of the day with a nonzero `TotalWithTax` whose payments do not add up
            // to it. A total of 100 with payments 60 and 40 passes. Payments of 60 alone, or no
            // payments at all (`SUM` is NULL), put the ticket in the list.
            List<int> NonPaidTickets = db.Database.SqlQuery<int>(query, DOB.Date).ToList();

            if (NonPaidTickets != null && NonPaidTickets.Count > 0)
            {
                // Only the first unpaid ticket is looked up and reported. The check is skipped if
                // that Id no longer resolves to a ticket.
                Models.Ticket.Ticket oTicket = db.TicketsList.FirstOrDefault(x => x.Id == NonPaidTickets.FirstOrDefault());
                if (oTicket != null)
                {
                    throw new Exception("Unable to process end of day!\nTicket number " + oTicket.TicketNumber + " not fully paid.");
                }
            }

            // The branch for the voucher comes from the terminal, not from the business date.
            Models.Settings.Terminal terminal = db.TerminalsList.FirstOrDefault(x => x.Id == TerminalId);
            if (terminal == null)
            {
                throw new Exception("Invalid Terminal Id");
            }
            // A null branch or a branch below 1 is rejected before the cast below, so the cast
            // never sees null.
            if (terminal.BranchId == null || (terminal.BranchId < 1))
            {
                throw new Exception("Invalid Branch");
            }
            int BranchId = (int)terminal.BranchId;




            #region PosConsumption
            Public_Lib.Class_Ini ini = new Public_Lib.Class_Ini();
            // Consumption is posted only when the INI key `POSTCONSUMPTION` in section `EOD` reads
            // 1. The default is 0, so a missing key skips the whole region.
            if (ini.ReadInteger("EOD", "POSTCONSUMPTION", 0) == 1)
            {
                //Deleting Consumption if any.
                query = "SELECT Id FROM TblTranMas WHERE TransTypeId=12 AND CONVERT(Date,DOB)=@p0";
                // Looks for an earlier consumption voucher of this day by `TransTypeId` 12. Only
                // the first Id returned is removed.
                int trMasId = db.Database.SqlQuery<int>(query, bData.DOB.Date).FirstOrDefault();
                if (trMasId > 0)
                {
                    // Details are deleted before their master inside one transaction, so the
                    // master never goes without its details being removed too. This delete is
                    // committed on its own, before the final save, and stays even if a later step
                    // throws.
                    using (var dbTransaction = db.Database.BeginTransaction())
                    {
                        query = "DELETE FROM TblTranDetail WHERE TranMasId=@p0";
                        db.Database.ExecuteSqlCommand(query, trMasId);

                        query = "DELETE FROM TblTranMas WHERE Id=@p0";
                        db.Database.ExecuteSqlCommand(query, trMasId);

                        dbTransaction.Commit();
                    }
                }

                //Preparing for new consumption.
                if (FeedBackAction != null) { FeedBackAction("Preparing for generating consumption voucher as per recipie..."); }
                // Queues the consumption transaction type if it is not yet defined. It is written
                // with the final save.
                if (db.TransTypesList.Count(x => x.TypeId == (int)Models.EnumTransType.MenuItemConsumption) < 1)
                {
                    db.TransTypesList.Add(new Models.Trans.TransType
                    {
                        TypeId = (int)Models.EnumTransType.MenuItemConsumption,
                        Name = "MenuCons",
                        Desc = "MenuConsumption"
                    });
                }



                int businessDateId = bData.Id;
                // Builds a voucher only if some order's `DOB` equals this business date's `DOB`
                // exactly.
                if (db.OrdersList.Where(x => db.BusinessDatesList.Any(b => b.Id == businessDateId && b.DOB == x.DOB)).Any())
                {
                    Models.Trans.TranMas transMas = new Models.Trans.TranMas();
                    transMas.TransTypeId = (int)Models.EnumTransType.MenuItemConsumption;
                    transMas.DOB = bData.DOB;
                    transMas.BranchId = BranchId;
                    transMas.UserNameAdded = "";
                    transMas.UserNameModified = "";
                    transMas.UserNamePosted = "";
                    transMas.IsPosted = true;
                    transMas.IsClosed = true;
                    transMas.TransactionDate = DateTime.Now;
                    // Voucher numbers run per transaction type: the first gets 1, and otherwise
                    // the current maximum plus one. With existing numbers 1 to 7, the new voucher
                    // is 8.
                    if (db.TranMasList.Count(x => x.TransTypeId == (int)Models.EnumTransType.MenuItemConsumption) < 1)
                    {
                        transMas.VchNo = 1;
                    }
                    else
                    {
                        transMas.VchNo = (db.TranMasList.Where(x => x.TransTypeId == (int)Models.EnumTransType.MenuItemConsumption).Max(x => x.VchNo)) + 1;
                    }
                    transMas.FullVchNo = string.Format("{0}", transMas.VchNo);

                    List<Models.Trans.TranDetail> transDetailList = new List<Models.Trans.TranDetail>();

                    // One row per ingredient with its base-unit quantity and unit cost for the
                    // whole day, from the shared context.
                    List<Models.NonDbModels.ConsumptionModel> consumptions = CalculateDOBConsumptionFromRecipe(bData.DOB);
                    if (consumptions != null)
                    {
                        double totalCost = 0;
                        foreach (Models.NonDbModels.ConsumptionModel consum in consumptions)
                        {
                            // Each line's cost is quantity times unit cost. For example, 2.5 base
                            // units at 4 give 10, used for cost and all amount fields while
                            // `Amount` stays 0.
                            totalCost = consum.BaseUnitQty * consum.SingleQtyCost;
                            transDetailList.Add(new Models.Trans.TranDetail
                            {
                                InventoryItemId = consum.IngredientItemId,
                                UnitId = consum.BaseUnitId,
                                Qty = (float)consum.BaseUnitQty,
                                Pack = 1,
                                DOB = DOB,
                                BranchId = BranchId,
                                Amount = 0,
                                AmountAfterDiscount = (float)totalCost,
                                AmountWithoutTax = (float)totalCost,
                                AmountWithTax = (float)totalCost,
                                TaxAmount = 0,
                                Rate = (float)consum.SingleQtyCost,
                                Discount = 0,
                                DiscRate = (float)consum.SingleQtyCost,
                                Cost = (float)totalCost,
                                IncreaseInventory = -1,
                                TransactionDate = transMas.TransactionDate,
                                Note = Note
                            });
                        }
                    }
                    transMas.TranDetails = transDetailList;
                    // The voucher is queued only when it has at least one line, so a day without
                    // recipe ingredients adds no empty master.
                    if (transDetailList.Count > 0)
                    {
                        db.TranMasList.Add(transMas);
                    }
                }
            }
            #endregion
            #endregion



            #region End Of Day
            if (FeedBackAction != null) { FeedBackAction("Closing Day..."); }
            // These updates are tracked only; they reach the database with the single save at the
            // end.
            bData.IsClosed = true;
            bData.CloseDateTime = DateTime.Now;
            bData.ClosedTerminalId = TerminalId;
            bData.CloseNote = Note;

            #region Open Next Day
            if (OpenNextDay)
            {
                if (FeedBackAction != null) { FeedBackAction("Opening Next Day..."); }
                DateTime newDob = (DOB).AddDays(1);

                // Searches a window of 3 milliseconds either side of the next day's `DOB`. A
                // stored value that differs by a few milliseconds still counts as an existing next
                // day and is not added twice.
                DateTime newDobFrom = newDob.AddMilliseconds(-3), newDobTo = newDob.AddMilliseconds(3);
                if (!db.BusinessDatesList.Any(x => x.DOB >= newDobFrom && x.DOB <= newDobTo))
                {
                    Models.Ticket.BusinessDate newBusinessDate = new Models.Ticket.BusinessDate
                    {
                        DOB = newDob,
                        IsClosed = false,
                        BranchId = bData.BranchId,
                        OpenDateTime = DateTime.Now,
                        OpenedTerminalId = TerminalId,
                        OpenNote = Note,
                        OpenedUserName = UserName
                    };
                    db.BusinessDatesList.Add(newBusinessDate);
                }
            }
            #endregion

            // Writes the closed date, the new date, any new transaction type and the voucher
            // together.
            await db.SaveChangesAsync();
            #endregion
            return true;
        }

        /// <summary>
        /// Runs the same checks and close as `EndOfDay`, except for the future-date and payment
        /// checks. It builds consumption by walking each order and its modifiers instead of the
        /// aggregated SQL. The voucher gets no `VchNo`, and earlier vouchers of the day are not
        /// deleted.
        /// </summary>
        public async Task<bool> EndOfDayOld(Action<string> FeedBackAction, DateTime DOB, int TerminalId, string UserName, string Note, bool OpenNextDay = true)
        {
            if (FeedBackAction != null) { FeedBackAction("Initializing..."); }
            Public_Lib.Class_Ini ini = new Public_Lib.Class_Ini();

            #region Varification
            // Works on a fresh local context, not the shared field, so the save below covers only
            // what this call tracked.
            DataContext db = new DataContext();
            Models.Ticket.BusinessDate bData = db.BusinessDatesList.Where(x => x.DOB.Year == DOB.Year && x.DOB.Month == DOB.Month && x.DOB.Day == DOB.Day).FirstOrDefault();

            if (bData == null)
            {
                throw new Exception("Invalid Business Date");
            }
            if (bData.IsClosed)
            {
                throw new Exception("Business Date Already Closed");
            }

            if (FeedBackAction != null) { FeedBackAction("Varifying Tickets..."); }
            var openTickets = db.TicketsList.Where(x => (x.DOB.Year == (DOB).Year && x.DOB.Month == (DOB).Month && x.DOB.Day == (DOB).Day) && x.IsClosed == false);
            if (openTickets.Any())
            {
                throw new Exception("Unable to process end of day!\nTicket number " + openTickets.FirstOrDefault().TicketNumber + " not closed");
            }

            Models.Settings.Terminal terminal = db.TerminalsList.FirstOrDefault(x => x.Id == TerminalId);
            if (terminal == null)
            {
                throw new Exception("Invalid Terminal Id");
            }
            if (terminal.BranchId == null || (terminal.BranchId < 1))
            {
                throw new Exception("Invalid Branch");
            }
            int BranchId = (int)terminal.BranchId;

            #region PosConsumption
            if (ini.ReadInteger("EOD", "POSTCONSUMPTION", 0) == 1)
            {
                if (FeedBackAction != null) { FeedBackAction("Preparing for generating consumption voucher as per recipie..."); }
                if (db.TransTypesList.Count(x => x.TypeId == (int)Models.EnumTransType.MenuItemConsumption) < 1)
                {
                    db.TransTypesList.Add(new Models.Trans.TransType
                    {
                        TypeId = (int)Models.EnumTransType.MenuItemConsumption,
                        Name = "MenuCons",
                        Desc = "MenuConsumption"
                    });
                }

                int businessDateId = bData.Id;
                if (db.OrdersList.Where(x => db.BusinessDatesList.Any(b => b.Id == businessDateId && b.DOB == x.DOB)).Any())
                {
                    Models.Trans.TranMas transMas = new Models.Trans.TranMas();
                    transMas.TransTypeId = (int)Models.EnumTransType.MenuItemConsumption;
                    transMas.DOB = bData.DOB;
                    transMas.BranchId = BranchId;
                    transMas.UserNameAdded = "";
                    transMas.UserNameModified = "";
                    transMas.UserNamePosted = "";
                    transMas.IsPosted = true;
                    transMas.IsClosed = true;
                    transMas.TransactionDate = DateTime.Now;


                    List<Models.Trans.TranDetail> transDetailList = new List<Models.Trans.TranDetail>();
                    // Each order of the business date is expanded into ingredient lines. Portions
                    // without ingredients add nothing, because `PortionToTranDetail` returns null
                    // for them.
                    foreach (Models.Ticket.Order Order in db.OrdersList.Where(x => db.BusinessDatesList.Any(b => b.Id == businessDateId && b.DOB == x.DOB)))
                    {
                        // Reports the item being expanded. The note written on each line names the
                        // order and ticket so the line can be traced back.
                        if (FeedBackAction != null) { FeedBackAction("Calculating ingredients => " + Order.MenuItemName + " " + Order.PortionName); }
                        string Note2Order = string.Format("Order {0} {1}, Qty: {2}, TicketNo: {3}", Order.MenuItemName, Order.PortionName, Order.Quantity, Order.TicketId);
                        List<Models.Trans.TranDetail> dets = PortionToTranDetail(db, Order.MenuItemPortionId, bData.DOB, transMas.TransactionDate, BranchId, Convert.ToSingle(Order.Quantity), Note2Order);
                        if (dets != null)
                        {
                            transDetailList.AddRange(dets);
                        }
                        if (Order.OrderModifiers.Any())// foreach Modifier
                        {
                            foreach (Models.Ticket.OrderModifier OrderModifier in Order.OrderModifiers)
                            {
                                string Note2Modifier = "";
                                Models.Menu.MenuItemPortion mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == OrderModifier.MenuItemPortionId);
                                if (mip != null)
                                {
                                    // Loads the menu item when the portion was returned without
                                    // it, so the note can show the item name.
                                    if (mip.menuItem == null)
                                    {
                                        mip.menuItem = db.menuItemsList.FirstOrDefault(x => x.Id == mip.MenuItemId);
                                    }
                                    Note2Modifier = string.Format("Modifier: {0} {1}, ModQty: {2}", mip.menuItem.ItemName, mip.PortionName, OrderModifier.Quantity);
                                }

                                // Modifier quantities count per unit of the order. A modifier of
                                // quantity 3 on an order of 2 posts ingredients for 6.
                                decimal orderQty2Post = (decimal)(OrderModifier.Quantity) * Order.Quantity;
                                List<Models.Trans.TranDetail> modifierDets = PortionToTranDetail(db, OrderModifier.MenuItemPortionId, bData.DOB, transMas.TransactionDate, BranchId, Convert.ToSingle(orderQty2Post), Note2Order + "->" + Note2Modifier);
                                if (modifierDets != null)
                                {
                                    transDetailList.AddRange(modifierDets);
                                }

                                if (OrderModifier.ChildOrdereModifiers.Any())// foreach Child Modifier
                                {
                                    foreach (Models.Ticket.OrderModifier childModifier in OrderModifier.ChildOrdereModifiers)
                                    {
                                        string Note2ChildModifier = "";
                                        Models.Menu.MenuItemPortion ChildMip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == childModifier.MenuItemPortionId);
                                        if (ChildMip != null)
                                        {
                                            if (ChildMip.menuItem == null)
                                            {
                                                ChildMip.menuItem = db.menuItemsList.FirstOrDefault(x => x.Id == ChildMip.MenuItemId);
                                            }
                                            Note2ChildModifier = string.Format("SubModifier: {0} {1}, ModQty: {2}", ChildMip.menuItem.ItemName, ChildMip.PortionName, childModifier.Quantity);
                                        }

                                        // Child modifiers multiply through both levels. A child
                                        // quantity of 1, a modifier quantity of 3 and an order
                                        // quantity of 2 give 6.
                                        decimal orderQty2PostSingleLevel = (decimal)((childModifier.Quantity) * OrderModifier.Quantity) * Order.Quantity;
                                        List<Models.Trans.TranDetail> ChildModifierDets = PortionToTranDetail(db, childModifier.MenuItemPortionId, bData.DOB, transMas.TransactionDate, BranchId, Convert.ToSingle(orderQty2PostSingleLevel), Note2Order + "->" + Note2Modifier + "->" + Note2ChildModifier);
                                        if (ChildModifierDets != null)
                                        {
                                            transDetailList.AddRange(ChildModifierDets);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    transMas.TranDetails = transDetailList;
                    // As in `EndOfDay`, the voucher is added only when it has lines.
                    if (transDetailList.Count > 0)
                    {
                        db.TranMasList.Add(transMas);
                    }
                }
            }
            #endregion
            #endregion

            #region End Of Day
            if (FeedBackAction != null) { FeedBackAction("Closing Day..."); }
            bData.IsClosed = true;
            bData.CloseDateTime = DateTime.Now;
            bData.ClosedTerminalId = TerminalId;
            bData.CloseNote = Note;

            #region Open Next Day
            if (OpenNextDay)
            {
                if (FeedBackAction != null) { FeedBackAction("Opening Next Day..."); }
                DateTime newDob = (DOB).AddDays(1);

                DateTime newDobFrom = newDob.AddMilliseconds(-3), newDobTo = newDob.AddMilliseconds(3);
                if (!db.BusinessDatesList.Any(x => x.DOB >= newDobFrom && x.DOB <= newDobTo))
                {
                    Models.Ticket.BusinessDate newBusinessDate = new Models.Ticket.BusinessDate
                    {
                        DOB = newDob,
                        IsClosed = false,
                        BranchId = bData.BranchId,
                        OpenDateTime = DateTime.Now,
                        OpenedTerminalId = TerminalId,
                        OpenNote = Note,
                        OpenedUserName = UserName
                    };
                    db.BusinessDatesList.Add(newBusinessDate);
                }
            }
            #endregion

            await db.SaveChangesAsync();
            #endregion
            return true;
        }

        /// <summary>
        /// Returns the day's ingredient usage as one row per ingredient, base unit and unit cost.
        /// Sold quantities per portion come from both orders and order modifiers of that date. The
        /// first branch of the query expands ingredients whose item type is not 2. The second
        /// branch expands ingredients of type 2, which the query aliases as semi-finished, through
        /// their production ingredients. Worked example: 10 sold portions using an ingredient with
        /// Qty 0.2 and Pack 1 give 2 base units. If that ingredient is type 2 and its production
        /// recipe uses Qty 0.1 with Pack 2, the second branch yields 0.2 × 2 = 0.4 units.
        /// </summary>
        public List<Models.NonDbModels.ConsumptionModel> CalculateDOBConsumptionFromRecipe(DateTime DOB)
        {
            query = @"SELECT IngredientItemId,BaseUnitId,ROUND(SingleQtyCost,4) SingleQtyCost,ROUND(SUM(BaseUnitQty),4) BaseUnitQty
FROM (SELECT TblMenuItemIngredients.IngredientItemId,TblInventoryItems.BaseUnitId,((TblMenuItemIngredients.Qty*TblMenuItemIngredients.Pack)*SUM(TblSoldMenuItemsWithQty.Quantity)) BaseUnitQty,TblInventoryItems.BaseUnitCost SingleQtyCost
FROM (SELECT MenuItemPortionId,SUM(Quantity) Quantity FROM TblOrders WHERE CONVERT(Date,TblOrders.DOB)=@p0 GROUP BY TblOrders.MenuItemPortionId UNION ALL SELECT TblOrderModifiers.MenuItemPortionId,SUM(TblOrderModifiers.Quantity) Quantity FROM TblOrderModifiers WHERE CONVERT(Date,TblOrderModifiers.DOB)=@p0 GROUP BY TblOrderModifiers.MenuItemPortionId) AS TblSoldMenuItemsWithQty 
LEFT JOIN TblMenuItemIngredients ON TblMenuItemIngredients.MenuItemPortionId=TblSoldMenuItemsWithQty.MenuItemPortionId 
LEFT JOIN TblInventoryItems ON TblInventoryItems.Id=TblMenuItemIngredients.IngredientItemId WHERE TblMenuItemIngredients.IngredientItemId IS NOT NULL AND TblInventoryItems.ItemType!=2 
GROUP BY TblMenuItemIngredients.IngredientItemId,TblInventoryItems.BaseUnitId,TblMenuItemIngredients.Qty,TblMenuItemIngredients.Pack,TblInventoryItems.BaseUnitCost UNION ALL 
SELECT TblProductionItemIngredients.IngredientItemId,TblInventoryItems.BaseUnitId,((TblProductionItemIngredients.Qty*TblProductionItemIngredients.Pack)*SUM(SemiFinishedItemBaseUnitQty)) BaseUnitQty,TblInventoryItems.BaseUnitCost SingleQtyCost
FROM (SELECT TblMenuItemIngredients.IngredientItemId  SemiFinishedItemId,((TblMenuItemIngredients.Qty*TblMenuItemIngredients.Pack)*SUM(TblSoldMenuItemsWithQty.Quantity)) SemiFinishedItemBaseUnitQty
FROM (SELECT MenuItemPortionId,SUM(Quantity) Quantity FROM TblOrders WHERE CONVERT(Date,TblOrders.DOB)=@p0 GROUP BY TblOrders.MenuItemPortionId UNION ALL SELECT TblOrderModifiers.MenuItemPortionId,SUM(TblOrderModifiers.Quantity) Quantity FROM TblOrderModifiers WHERE CONVERT(Date,TblOrderModifiers.DOB)=@p0 GROUP BY TblOrderModifiers.MenuItemPortionId) AS TblSoldMenuItemsWithQty 
LEFT JOIN TblMenuItemIngredients ON TblMenuItemIngredients.MenuItemPortionId=TblSoldMenuItemsWithQty.MenuItemPortionId 
LEFT JOIN TblInventoryItems ON TblInventoryItems.Id=TblMenuItemIngredients.IngredientItemId WHERE TblMenuItemIngredients.IngredientItemId IS NOT NULL AND TblInventoryItems.ItemType=2 
GROUP BY TblMenuItemIngredients.IngredientItemId,TblMenuItemIngredients.Qty,TblMenuItemIngredients.Pack) AS TblSemiFinishedItemWithQty 
LEFT JOIN TblProductionItemIngredients ON TblProductionItemIngredients.ProductionItemId=TblSemiFinishedItemWithQty.SemiFinishedItemId 
LEFT JOIN TblInventoryItems ON TblInventoryItems.Id=TblProductionItemIngredients.IngredientItemId GROUP BY TblProductionItemIngredients.IngredientItemId,TblInventoryItems.BaseUnitId,TblProductionItemIngredients.Qty,TblProductionItemIngredients.Pack,TblInventoryItems.BaseUnitCost) AS TblConsumption 
WHERE IngredientItemId IS NOT NULL GROUP BY IngredientItemId,BaseUnitId,SingleQtyCost";

            // The date is passed as `@p0` with its time removed, matching the `CONVERT(Date, ...)`
            // filters in the query. Quantities and unit costs are rounded to four decimals by the
            // query.
            return db.Database.SqlQuery<Models.NonDbModels.ConsumptionModel>(query, DOB.Date).ToList();
        }

        /// <summary>
        /// Turns one portion's recipe into stock lines for a quantity sold. It returns null, not an
        /// empty list, when the portion has no ingredients, so callers must check before
        /// `AddRange`.
        /// </summary>
        private List<Models.Trans.TranDetail> PortionToTranDetail(DataContext db, int MenuItemPortionId, DateTime DOB, DateTime TrDate, int BranchId, float OrderQty, string Note)
        {
            List<Models.Trans.TranDetail> transDetailList = null;

            var ingredients = db.MenuItemIngredientsList.Where(x => x.MenuItemPortionId == MenuItemPortionId);
            if (ingredients.Any())
            {
                transDetailList = new List<Models.Trans.TranDetail>();
                foreach (Models.Inventory.MenuItemIngredient miIng in ingredients)
                {
                    // Quantity scales the recipe quantity by the sold quantity, for example 0.25 ×
                    // 4 = 1, with the recipe's unit and pack kept. All money fields are left at 0.
                    transDetailList.Add(new Models.Trans.TranDetail
                    {
                        InventoryItemId = miIng.IngredientItemId,
                        UnitId = miIng.UnitId,
                        Qty = miIng.Qty * (OrderQty),
                        Pack = miIng.Pack,
                        DOB = DOB,
                        BranchId = BranchId,
                        Amount = 0,
                        AmountAfterDiscount = 0,
                        AmountWithoutTax = 0,
                        AmountWithTax = 0,
                        TaxAmount = 0,
                        Cost = 0,
                        Discount = 0,
                        DiscRate = 0,
                        IncreaseInventory = -1,
                        TransactionDate = TrDate,
                        Note = Note
                    });
                }
            }

            // Either null or a list with one line per ingredient row of the portion.
            return transDetailList;

        }
    }
}
