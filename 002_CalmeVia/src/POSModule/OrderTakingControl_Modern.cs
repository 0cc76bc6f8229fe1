/*
 * Closes a ticket. A ticket held by another terminal is handed back without changes. Otherwise it
 * checks minimum modifiers, releases an empty or New ticket, and asks for a missing ticket type.
 * It then saves a new ticket or modifies an open one, each behind its user right. After that it
 * recomputes the paid and remaining amounts, can print a receipt for a fully paid ticket not yet
 * printed, and runs the terminal's print job on a background thread. Each early return skips
 * everything after it, the print job included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using CalmeVia.Common;
using System.Threading.Tasks;

namespace CalmeVia.POSModule
{
    public partial class OrderTakingControl
    {
        /// <summary>
        /// Saves or modifies the ticket, updates its payment state, prints the
        /// receipt when needed and runs the terminal's print job.
        /// </summary>
        async Task HandleCloseTicket()
        {
            // Only a ticket held by another terminal is handed back, with true and without saving.
            // A CurrentTerminalId of 0 does not count as held.
            if (TicketViewModel.TicketModel.CurrentTerminalId != 0 && TicketViewModel.TicketModel.CurrentTerminalId != CalmeVia.Global.Settings.ThisTerminal.Id)
            {
                MyMessageBox.MyWarning("Ticket was opened as readonly mode.\nNo changes will effect.", "");
                _OnCloseTicketAction(true, TicketViewModel.TicketModel, this.QuickServiceOrderTab);
                return;
            }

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

            // With no orders, or while still New, the entity is released and the caller is told
            // nothing was saved. TicketModel.Orders is read before the null check, so a null
            // TicketModel throws before that check is reached.
            if (TicketViewModel.TicketModel.Orders.Count < 1 || TicketViewModel.TicketModel == null || TicketViewModel.TicketModel.TicketStates == enTicketState.New)
            {
                actionTickets.ReleaseEntityFromTicket(TicketViewModel.TicketModel);
                _OnCloseTicketAction(false, TicketViewModel.TicketModel, this.QuickServiceOrderTab);
                return;
            }

            // Stamped before either save path, so SaveTicket and ModifyTicket both see the user
            // who closed the ticket.
            TicketViewModel.TicketModel.LastModifiedUserName = CalmeVia.Global.Settings.ThisUser.Name;

            // A ticket with neither a type id nor a type gets a selection window. Closing it
            // without a choice stops the close and leaves the ticket on screen.
            if (TicketViewModel.TicketModel.TicketTypeId < 1 && TicketViewModel.TicketModel.TicketType == null)
            {
                var typeAsking = new TicketTypeSelectionWindow(TicketViewModel.TicketModel);
                if (typeAsking.ShowDialog() == true)
                    TicketViewModel.TicketModel.TicketType = typeAsking.SelectedType;

                if (TicketViewModel.TicketModel.TicketType == null)
                {
                    CalmeVia.Common.ExMessageBox.Show("Invalid TicketType!");
                    return;
                }
                TicketViewModel.RefreshScreen();
            }

            List<Order> Orders2Print = new List<Order>();
            try
            {
                foreach (Order o in TicketViewModel.TicketModel.Orders)
                {
                    // Each order's current states are copied into its Pre fields before saving.
                    // Every order goes into the print list, not only new ones.
                    o.PreOrderStates = o.OrderStates;
                    o.PreOrderSubStates = o.OrderSubStates;
                    Orders2Print.Add(o);
                }
                if (TicketViewModel.TicketModel.Entity == null)
                {
                    TicketViewModel.TicketModel.Entity = db.EntityList.Single(x => x.Id == TicketViewModel.TicketModel.EntityId);
                }
            }
            catch (Exception ex)
            {
                CalmeVia.Common.ExMessageBox.Show(ex.Message);
                return;
            }

            // Records whether the ticket was already closed before saving. Only a ticket that was
            // open can print the receipt below.
            bool CreateOrder = true;
            if (TicketViewModel.TicketModel.IsClosed)
                CreateOrder = false;

            // An Id below 1 means the ticket was never stored, so it needs the CreateTicket right
            // and SaveTicket. A stored open ticket needs ModifyTicket, and a closed one is handed
            // back unchanged. A failed save or modify returns before totals and printing.
            if (TicketViewModel.TicketModel.Id < 1)
            {
                try
                {
                    if (!CalmeVia.Global.Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(CalmeVia.Global.Settings.ThisUser.UserRoleId, "CreateTicket", true))
                    {
                        CalmeVia.Common.ExMessageBox.Show("Sorry " + CalmeVia.Global.Settings.ThisUser.Name + ".\nYou are not authorized!!!");
                        return;
                    }
                    if (actionTickets.SaveTicket(TicketViewModel.TicketModel, CalmeVia.Global.Settings.ThisBranch.Id, CalmeVia.Global.Settings.ThisTerminal.Id, CalmeVia.Global.Settings.ThisUser.Id, 0))
                    {
                        // The caller is notified before the payment state and the printing below
                        // run.
                        _OnCloseTicketAction(true, TicketViewModel.TicketModel, this.QuickServiceOrderTab);
                    }
                    else
                    {
                        TicketViewModel.RefreshScreen();
                        return;
                    }
                    TicketViewModel.RefreshScreen();
                }
                catch (Exception ex)
                {
                    // The inner exception's message is added only when it differs from the outer
                    // one.
                    CalmeVia.Common.ExMessageBox.Show(ex.Message + "\n" + (ex.InnerException != null && ex.InnerException.Message != ex.Message ? "Reason: " + ex.InnerException.Message : ""));
                    return;
                }
            }
            else if (!TicketViewModel.TicketModel.IsClosed)
            {
                try
                {
                    if (!CalmeVia.Global.Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(CalmeVia.Global.Settings.ThisUser.UserRoleId, "ModifyTicket", true))
                    {
                        CalmeVia.Common.ExMessageBox.Show("Sorry " + CalmeVia.Global.Settings.ThisUser.Name + ".\nYou are not authorized!!!");
                        return;
                    }
                    if (actionTickets.ModifyTicket(TicketViewModel.TicketModel, CalmeVia.Global.Settings.ThisUser.Id))
                    {
                        TicketViewModel.RefreshScreen();
                        _OnCloseTicketAction(true, TicketViewModel.TicketModel, this.QuickServiceOrderTab);
                    }
                    else
                        return;
                }
                catch (Exception ex)
                {
                    CalmeVia.Common.ExMessageBox.Show(ex.Message);
                    return;
                }
            }
            else
            {
                _OnCloseTicketAction(true, TicketViewModel.TicketModel, this.QuickServiceOrderTab);
            }

            // Recomputed after saving from the payments. For example, a TotalWithTax of 100 with
            // payments of 60 gives a remaining amount of 40, which is PartiallyPaid. Payments of 0
            // give UnPaid, and exactly 100 gives FullyPaid.
            TicketViewModel.TicketModel.TotalPaid = TicketViewModel.TicketModel.Payments.Sum(x => x.Amount);
            TicketViewModel.TicketModel.RemainingAmount = TicketViewModel.TicketModel.TotalWithTax - TicketViewModel.TicketModel.TotalPaid;

            if (TicketViewModel.TicketModel.TotalPaid == 0)
                TicketViewModel.TicketModel.TicketPaymentStates = enTicketPaymentState.UnPaid;
            else if (TicketViewModel.TicketModel.TotalWithTax == TicketViewModel.TicketModel.TotalPaid)
                TicketViewModel.TicketModel.TicketPaymentStates = enTicketPaymentState.FullyPaid;
            else TicketViewModel.TicketModel.TicketPaymentStates = enTicketPaymentState.PartiallyPaid;

            // Local modifier texts are filled in before either print step reads the orders.
            FinalizeOrdersToPrint(Orders2Print);
            if (CreateOrder && TicketViewModel.TicketModel.TicketPaymentStates == enTicketPaymentState.FullyPaid)
            {
                enDialogAction ActionToDo = enDialogAction.None;

                if (TicketViewModel.TicketModel.Id > 0)
                {
                    // IsPrinted is read from the stored row rather than trusted from the in-memory
                    // ticket. The {0} placeholder is passed as a query parameter.
                    TicketViewModel.TicketModel.IsPrinted = db.Database.SqlQuery<bool>("SELECT IsPrinted FROM TblTickets WHERE Id={0}", TicketViewModel.TicketModel.Id).Single();
                }

                ActionToDo = enDialogAction.None;
                if (TicketViewModel.TicketModel.IsPrinted == true)
                {
                    ActionToDo = enDialogAction.None;
                }
                else
                {
                    // A receipt that has not been printed before either asks the user when
                    // confirmation is configured, or prints automatically. Only the SaveAndPrint
                    // result prints here. Cancelling the confirm window leaves ActionToDo as
                    // None, and nothing is printed.
                    if (CalmeVia.Global.Settings.ConfirmPrintReceiptOnFullySettled == true)
                    {
                        ConfirmPrintWindow winCnfPrint = new ConfirmPrintWindow();
                        winCnfPrint.Owner = CalmeVia.Global.Windows.shellWindow;

                        if (winCnfPrint.ShowDialog() == true)
                            ActionToDo = winCnfPrint.DialogAction;
                    }
                    else
                        ActionToDo = enDialogAction.SaveAndPrint;
                }

                if (ActionToDo == enDialogAction.SaveAndPrint)
                {
                    // The receipt prints on a pool thread, and the method resumes only when it
                    // ends, so the print job below starts after the receipt.
                    await Task.Run(() => TicketViewModel.PrintReceipt(Orders2Print));
                }
            }
            // The ticket type and the table, which SaveTicket clears, are resolved again before the
            // print job, which reads the ticket on a background thread.
            if (TicketViewModel.TicketModel.TicketTypeId > 0 && TicketViewModel.TicketModel.TicketType == null) TicketViewModel.TicketModel.TicketType = CalmeVia.Global.Data.TicketTypeList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.TicketTypeId);
            if (TicketViewModel.TicketModel.EntityId > 0 && TicketViewModel.TicketModel.Entity == null) TicketViewModel.TicketModel.Entity = db.EntityList.FirstOrDefault(x => x.Id == TicketViewModel.TicketModel.EntityId);

            // Resolve the print job here so the background task opens no context of its own.
            var singlePrintJob = OrderTakingControl.LoadTerminalPrintJob();
            // The print job runs off the UI thread, and its exceptions are caught inside the task,
            // where the error message box is raised.
            await Task.Run(() =>
            {
                try
                {
                    pp.ProcessPrintJob(singlePrintJob, TicketViewModel.TicketModel, Orders2Print, true);
                }
                catch (Exception ex)
                {
                    MyMessageBox.MyErrorMessage("Failed to Execute Print Job!!!\n" + ex.Message, "");
                }
            });
        }

    }
}
