/*
 * Turns incoming Jahez delivery orders into ApiOrder records, updates their state from Jahez
 * status events, and stores or lists ApiOrders through one DataContext held by the class.
 * AddJahezOrder validates the payload and resolves each product through DBJahezProduct to a local
 * menu portion and menu item. It maps modifiers to modifier groups and group items, then passes
 * the assembled ApiOrder to AddApiOrder, which sets the source for Deliverect orders and the next
 * order number before saving. TriggerJahezEvent_HODatabase sends "order.update" events to
 * UpdateJahezOrderStatusInHODatabase, which finds the order by IdFromSource and maps a one-letter
 * status code to enApiOrderState.
 */
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain.Models.Jahez.WebHooks;
using Newtonsoft.Json;
using EvvaTra.Domain.Models.Jahez.DbTables;

namespace EvvaTra.Domain.Actions
{
    public class ActionApiOrders
    {
        /// <summary>
        /// Each instance owns one context shared by every method, so entities loaded or changed in
        /// one call stay tracked for later calls on the same instance.
        /// </summary>
        DataContext db = new DataContext();

        #region Jahez Actions

        /// <summary>
        /// The payload checks run before any query and throw a plain Exception with a message. The
        /// result is whatever AddApiOrder returns: true, or an exception.
        /// </summary>
        public bool AddJahezOrder(JahezOrder order)
        {
            if (order.products == null || order.products.Count() == 0)
            {
                throw new Exception("No products found");
            }


            if (string.IsNullOrEmpty(order.branch_id))
            {
                throw new Exception("Invalid branch");
            }

            if (string.IsNullOrEmpty(order.jahez_id))
            {
                throw new Exception("Jehez Id Missing");
            }

            // Unlike the Deliverect path in AddApiOrder, a missing Jahez order source is not
            // created here; setup must provide it.
            EvvaTra.Domain.Models.Settings.OrderSource osDefault = db.OrderSourcesList.FirstOrDefault(x => x.Type == enOrderSourceType.Jahez);

            if(osDefault == null)
            {
                throw new Exception("Order Source with Jahez type is not created");
            }


            List<ApiOrderItem> listOfApi = new List<ApiOrderItem>();

            // Nothing is added to the context until AddApiOrder, so one unmapped product or
            // modifier aborts the whole order with nothing saved.
            foreach (var item in order.products)
            {
                // Lookup chain: Jahez product_id to DBJahezProduct, then MenuItemPortionId to
                // portion, then MenuItemId to menu item; each missing link throws with the product
                // id in the message.
                DBJahezProduct dBJahezProduct = db.DBJahezProductsList.FirstOrDefault(x => x.product_id == item.product_id);
                if (dBJahezProduct == null)
                {
                    throw new Exception("No Jahez product found,Configure and sync product Id '" + item.product_id +"' to resolve the issue");
                }

                EvvaTra.Domain.Models.Menu.MenuItemPortion _menuItemPortion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == dBJahezProduct.MenuItemPortionId);

                if (_menuItemPortion == null)
                {
                    throw new Exception("Jahez product is not matching with ElsaLor product portion,Check product Id '" + item.product_id + "'");
                }
                EvvaTra.Domain.Models.Menu.MenuItem _menuItem = db.menuItemsList.FirstOrDefault(x => x.Id == _menuItemPortion.MenuItemId);
                if (_menuItem == null)
                {
                    throw new Exception("Jahez product is not matching with ElsaLor product,Check product Id '" + item.product_id + "'");
                }


                // Every amount field takes original_price and only Price takes final_price.
                // Discount, Tax and ModifierPrice are fixed at zero.
                ApiOrderItem iOrderItem = new ApiOrderItem()
                {
                    MenuItemId = _menuItemPortion.MenuItemId,
                    MenuItemName = _menuItem.ItemName,
                    MenuItemLocalName = _menuItem.SeconfName,
                    MenuItemPortionId = _menuItemPortion.Id,
                    PortionName = _menuItemPortion.PortionName,
                    PortionLocalName = _menuItemPortion.PortionAltName,
                    Amount = Convert.ToDecimal(item.original_price),
                    Note = item.notes,
                    AmountAfterDiscount = Convert.ToDecimal( item.original_price),
                    AmountWithoutTax = Convert.ToDecimal(item.original_price),
                    AmountWithTax = Convert.ToDecimal(item.original_price),
                    Discount = 0,
                    Price = Convert.ToDecimal( item.final_price),
                    Quantity = item.quantity,
                    ModifierPrice = 0,
                    OrderPrice = Convert.ToDecimal(item.original_price),
                    Tax = 0
                };

                
                // Inside this branch the list is non-empty, so modifiers are kept only when at
                // least one of the portion's nine group ids is 1 or more. Otherwise they are
                // dropped without any error.
                if(item.modifiers != null && item.modifiers.Count() > 0)
                {
                    if(_menuItemPortion.ModifierGroupId1>=1 || _menuItemPortion.ModifierGroupId2 >= 1 || _menuItemPortion.ModifierGroupId3 >= 1 || 
                        _menuItemPortion.ModifierGroupId4 >= 1 || _menuItemPortion.ModifierGroupId5 >= 1 || _menuItemPortion.ModifierGroupId6 >= 1 ||
                        _menuItemPortion.ModifierGroupId7 >= 1 || _menuItemPortion.ModifierGroupId8 >= 1 || _menuItemPortion.ModifierGroupId9 >= 1 ||
                        item.modifiers.Count() <= 0)
                    {
                        foreach (var jahezModifier in item.modifiers)
                        {
                            int int_modifier_id;
                            // If modifier_id is not numeric, TryParse leaves 0 and the lookup
                            // searches for group Id 0.
                            int.TryParse(jahezModifier.modifier_id, out int_modifier_id);
                            // The Jahez modifier_id is used directly as the local ModifierGroup
                            // Id; there is no mapping table as there is for products.
                            ModifierGroup mg = db.ModifierGroupsList.FirstOrDefault(x => x.Id==int_modifier_id);
                            if (mg == null)
                            {
                                throw new Exception("Modifier Not mapped with modifier group:" + jahezModifier.modifier_id);
                            }

                            // ModifierId keeps the original Jahez string, while name, Max and Min
                            // come from the local group.
                            ApiOrderModifier apiOrderModifier = new ApiOrderModifier()
                            {
                                ModifierId = jahezModifier.modifier_id,
                                ModifierName = mg.Name,
                                Max = mg.Max,
                                Min = mg.Min
                            };


                            foreach (var modifierItem in jahezModifier.options)
                            {
                                ApiOrderModifierItem apiOrderModifierItem = new ApiOrderModifierItem()
                                {
                                    Quantity = modifierItem.quantity,
                                    Price = Convert.ToDecimal(modifierItem.original_price),
                                    ModifierItemId = modifierItem.id
                                };

                                int int_id;
                                // As with groups, the Jahez option id is taken as the
                                // ModifierGroupItem Id, with 0 when it does not parse.
                                int.TryParse(modifierItem.id, out int_id);
                                ModifierGroupItem modifierGroupItem = db.ModifierGroupItemsList.FirstOrDefault(x => x.Id == int_id);
                                if (modifierGroupItem == null)
                                {
                                    throw new Exception("Option Item Not mapped with modifier group item:"+ modifierItem.id);
                                }

                                EvvaTra.Domain.Models.Menu.MenuItemPortion modifierPortion = db.menuItemPortionsList.FirstOrDefault(x => x.Id == modifierGroupItem.MenuItemPortionId);
                                if (modifierPortion == null)
                                {
                                    throw new Exception("Option Item Not mapped with menu item portion:" + modifierItem.id);
                                }

                                EvvaTra.Domain.Models.Menu.MenuItem modifierMenuItem = db.menuItemsList.FirstOrDefault(x => x.Id == modifierPortion.MenuItemId);


                                // Example: item "Cheese" with portion "Normal" gives "Cheese "
                                // with a trailing space, and portion "Large" gives "Cheese Large".
                                // If the menu item is missing, the name stays unset but the option
                                // is still added.
                                if (modifierMenuItem != null)
                                    apiOrderModifierItem.MappedPortionName = modifierMenuItem.ItemName + " " + (modifierPortion.PortionName == "Normal" ? "" : modifierPortion.PortionName);
                                
                                apiOrderModifier.ApiOrderModifierItems.Add(apiOrderModifierItem);
                            }

                            iOrderItem.ApiOrderModifiers.Add(apiOrderModifier);
                        }

                    }
                }

                listOfApi.Add(iOrderItem);
            }

            // Convert.ToInt32 and Convert.ToInt16 throw on non-numeric strings, and a branch id
            // above 32767 overflows Int16. Both total fields take final_price, and both dates use
            // local server time.
            ApiOrder newApiOrder = new ApiOrder()
            {
                IdFromSource = Convert.ToInt32( order.jahez_id),
                OrderCreatedDate =DateTime.Now,
                OrderAcceptedDate = null,
                OrderReceivedDate = null,
                OrderDeliveredDate = null,
                DOB = DateTime.Now,
                OrderState = enApiOrderState.New,
                OrderSubState = enApiOrderSubState.Pending,
                OrderSourceId = osDefault.Id,
                PaymentMethod=order.payment_method,
                BranchId=Convert.ToInt16( order.branch_id),
                TotalAmount=Convert.ToDecimal( order.final_price),
                TotalAmountAfterTax = Convert.ToDecimal(order.final_price),
                Note=order.notes,
            };

            newApiOrder.OrderItems = listOfApi;

            // The order number and the save happen in AddApiOrder.
            return AddApiOrder(newApiOrder);
        }

        /// <summary>
        /// Returns true once validation passes. Events other than "order.update" are accepted and
        /// ignored, and the update method's result is not used.
        /// </summary>
        public bool TriggerJahezEvent_HODatabase(JahezOrderUpdateEvent jahezOrderUpdateEvent)
        {
            if (jahezOrderUpdateEvent == null)
            {
                throw new Exception("Invalid event");
            }

            if (string.IsNullOrEmpty(jahezOrderUpdateEvent.jahezOrderId))
            {
                throw new Exception("Invalid order id");
            }

            if (jahezOrderUpdateEvent.@event.Trim() == "order.update")
            {
                UpdateJahezOrderStatusInHODatabase(jahezOrderUpdateEvent);
            }

            return true;
        }

        public bool UpdateJahezOrderStatusInHODatabase(JahezOrderUpdateEvent jahezOrderUpdateEvent)
        {
            int ijahezOrderId;

            // A non-numeric id leaves 0, so the query looks for an order whose IdFromSource is 0.
            int.TryParse(jahezOrderUpdateEvent.jahezOrderId, out ijahezOrderId);

            // Matches on IdFromSource alone, without checking OrderSourceId, and takes the first
            // hit.
            ApiOrder api = db.ApiOrdersList.Where(x => x.IdFromSource == ijahezOrderId).FirstOrDefault();

            if (api != null)
            {
                // An unknown status code leaves the state as it is. SaveChanges still runs, which
                // also writes any other pending changes on the shared context. The method returns
                // true even when no order matches.
                switch (jahezOrderUpdateEvent.status)
                {
                   
                    case "N":
                        api.OrderState = enApiOrderState.New;
                        break;
                    case "A":
                        api.OrderState = enApiOrderState.Accepted;
                        break;
                    case "R":
                        api.OrderState = enApiOrderState.Rejected;
                        break;
                    case "D":
                        api.OrderState = enApiOrderState.Delivered;
                        break;
                    case "C":
                        api.OrderState = enApiOrderState.Canceled;
                        break;
                    case "T":
                        api.OrderState = enApiOrderState.Refunded;
                        break;
                    case "O":
                        api.OrderState = enApiOrderState.OutForDelivery;
                        break;
                }

                db.SaveChanges();
            }
            return true;
        }
        #endregion



        #region Temp
        /// <summary>
        /// For Deliverect orders, this sets the Deliverect source and creates it on first use.
        /// Orders from other agents keep the OrderSourceId they arrive with.
        /// </summary>
        public bool AddApiOrder(ApiOrder apiOrder)
        {
            try
            {
                if (apiOrder.onlineOrderAgent == OnlineOrderAgent.Deliverect)
                {
                    EvvaTra.Domain.Models.Settings.OrderSource os = db.OrderSourcesList.FirstOrDefault(x => x.Type == enOrderSourceType.Deliverect);

                    if (os == null)
                    {
                        EvvaTra.Domain.Models.Settings.OrderSource newOrderSource = new OrderSource()
                        {
                            Name = "Deliverect",
                            Type = enOrderSourceType.Deliverect
                        };

                        db.OrderSourcesList.Add(newOrderSource);
                        db.SaveChanges();
                    }

                    // Reads the source again after the possible insert, so the Id is taken from
                    // the stored row in both cases.
                    apiOrder.OrderSourceId = db.OrderSourcesList.FirstOrDefault(x => x.Type == enOrderSourceType.Deliverect).Id;
                       
                       
                }

                try
                {
                    // The next number is the stored maximum plus one, so a highest value of 41
                    // gives 42. With no rows, Entity Framework's Max on a non-nullable int throws,
                    // and the catch starts numbering at 1.
                    apiOrder.OrderNumber = db.ApiOrdersList.Max(x => x.OrderNumber) + 1;
                }
                catch (Exception)
                {
                    apiOrder.OrderNumber = 1;
                }

                db.ApiOrdersList.Add(apiOrder);
                db.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                // Uses the message two InnerException levels down when present, which for Entity
                // Framework save failures is usually the database error. Otherwise it uses the top
                // message, and the original exception is kept as the inner one.
                throw new Exception(ex.InnerException?.InnerException?.Message ?? ex.Message, ex);
            }


        }


        /// <summary>
        /// Returns every stored order for the branch, with no filter on state or date.
        /// </summary>
        public List<ApiOrder> GetApiOrder(int BranchId)
        {
            return db.ApiOrdersList.Where(x => x.BranchId == BranchId).ToList();
        }

        #endregion
    }
}
