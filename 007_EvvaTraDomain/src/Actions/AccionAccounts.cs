/*
 * Builds cash-in cash-book entries from a ticket's payments and adds them to that ticket's
 * CashBookEntries collection.
 */
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Actions
{
    public class AccionAccounts : ActionCommon
    {
        private void UpdateCashBookEntry(Ticket ticket, int EmployeeId)
        {
            foreach (var pay in ticket.Payments)
            {
                // Only payments with Id zero or below get an entry, so running this again before
                // those payments receive ids adds entries for the same payments again.
                if (pay.Id <= 0)
                {
                    CashBook cb = new CashBook();
                    cb.CashFlow = enCashFlow.CashIn;
                    cb.IsOpeningBank = false;
                    cb.UserId = EmployeeId;
                    cb.DOB = ticket.DOB;
                    cb.Date = pay.Date;
                    cb.Amount = pay.Amount;
                    cb.BranchId = ticket.BranchId;
                    cb.TerminalId = ticket.TerminalId;
                    cb.PaymentModeId = pay.PaymentModeId;
                    // Example: a 40.00 payment gives an entry with Amount 40.00, Value 40.00 and
                    // IncreaseValue 1.
                    cb.IncreaseValue = 1;
                    cb.Value = pay.Amount;
                    cb.Note = "Ticket Payment";
                    ticket.CashBookEntries.Add(cb);
                }
            }
        }
    }
}
