using EvvaTra.Domain.Models.Common;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Objects;
using System;
using System.Linq;

namespace EvvaTra.Domain.Actions
{
    /// <summary>
    /// Running numbers of a branch and the tax rule. Each call reads the database through its own
    /// context. The numbers are read, not reserved: two tills saving at once can get the same one.
    /// </summary>
    public class ActionLibrary
    {
        /// <summary>
        /// The next order number of the branch (highest so far plus one, 1 for the first). All
        /// lines added in one save share it.
        /// </summary>
        public int NextOrderNumber(int branchId)
        {
            using (DataContext db = new DataContext())
            {
                return (db.OrdersList.Where(x => x.BranchId == branchId).Max(x => (int?)x.OrderNumber) ?? 0) + 1;
            }
        }

        /// <summary>
        /// The next running ticket number of the branch (highest so far plus one).
        /// </summary>
        public int NextTicketNumber(int branchId)
        {
            using (DataContext db = new DataContext())
            {
                return (db.TicketsList.Where(x => x.BranchId == branchId).Max(x => (int?)x.TicketNumber) ?? 0) + 1;
            }
        }

        /// <summary>
        /// The next ticket number of the branch on the business date of dob (its calendar day),
        /// so the count starts again at 1 each business day.
        /// </summary>
        public int NextTicketNumberDOB(int branchId, DateTime dob)
        {
            DateTime from = dob.Date, to = dob.Date.AddDays(1);
            using (DataContext db = new DataContext())
            {
                return (db.TicketsList.Where(x => x.BranchId == branchId && x.DOB >= from && x.DOB < to)
                    .Max(x => (int?)x.TicketNumberDOB) ?? 0) + 1;
            }
        }

        /// <summary>
        /// The first voucher number of a branch that has none yet, and its full form: 1 and "S-1".
        /// </summary>
        public Tuple<int, string> NextVoucherData(int branchId)
        {
            int first = 1;
            return Tuple.Create(first, string.Format("S-{0}", first));
        }

        /// <summary>
        /// The tax of an amount under a tax template (see StaticFunctions.GetTaxOfItem for the
        /// rule). A null template means no tax.
        /// </summary>
        public TaxResult CalculateTax(TaxTemplate taxTemplate, decimal amount)
        {
            TaxObject tax = StaticFunctions.ApplyTax(taxTemplate, amount);
            return new TaxResult
            {
                TaxId = tax.TaxId,
                TaxName = tax.TaxName,
                TaxType = tax.TaxType,
                TaxRate = tax.TaxRate,
                AmountBeforeTax = tax.AmountBeforeTax,
                TaxAmount = tax.TaxAmount,
                AmountAfterTax = tax.AmountAfterTax
            };
        }
    }
}
