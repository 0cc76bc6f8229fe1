using EvvaTra.MyEnums;
using System;
using System.Linq;

namespace EvvaTra.Domain.Actions
{
    public class ActionEmployee
    {
        /// <summary>
        /// The cash an employee holds on a business day: the sum of the signed values (in
        /// positive, out negative) of the cash book rows booked under that employee on the
        /// calendar day of dob, in cash payment modes only. Every branch counts: the rows carry
        /// their branch, but the balance does not filter on it.
        /// </summary>
        public decimal GetEmployeeCashBalance(int employeeId, DateTime dob)
        {
            DateTime from = dob.Date, to = dob.Date.AddDays(1);
            using (DataContext db = new DataContext())
            {
                return db.CashBookList
                    .Where(x => x.UserId == employeeId && x.DOB >= from && x.DOB < to
                        && x.PaymentMode.paymentModeType == enPaymentModeType.Cash)
                    .Sum(x => (decimal?)x.Value) ?? 0;
            }
        }
    }
}
