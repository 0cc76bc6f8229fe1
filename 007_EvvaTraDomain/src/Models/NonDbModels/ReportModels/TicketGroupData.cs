using System;

namespace EvvaTra.Domain.Models.NonDbModels.ReportModels
{
    /// <summary>
    /// One row of ticket totals per business date and branch. Every settable property must be a
    /// column of the report query, or SqlQuery throws.
    /// </summary>
    public class TicketGroupData
    {
        public DateTime DOB { get; set; }
        public int BranchId { get; set; }
        public string BranchName { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalWithoutTax { get; set; }
        public decimal TotalWithTax { get; set; }
    }
}
