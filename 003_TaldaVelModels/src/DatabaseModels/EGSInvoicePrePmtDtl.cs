using System;

namespace TaldaVel.Models.DatabaseModels
{
    /// <summary>
    /// A prepayment invoice that was already issued, linked to the final invoice by TrId.
    /// </summary>
    public class EGSInvoicePrePmtDtl
    {
        public Guid UID { get; set; }
        public int TrId { get; set; }
        public string? VchNo { get; set; } //The number of the E-invoice that has been already issued
        public string? FullVchNo { get; set; } //The number of the E-invoice that has been already issued
        public DateTime VchDate { get; set; } //The date and exact time of the E-invoice that has been already issued
        public decimal TaxableAmount { get; set; } //The taxable amount of the E-invoice that has been already issued
        public decimal TaxAmount { get; set; } //The total taxes of the E-invoice that has been already issued
        /// <summary>
        /// Expected to equal TaxableAmount plus TaxAmount, e.g. 100 + 15 = 115 at 15 percent;
        /// nothing here checks that.
        /// </summary>
        public decimal WithTaxAmount { get; set; } //The amount with taxes of the E-invoice that has been already issued
        public decimal TaxPercentage { get; set; } //Tax Percentage
        public string? Note { get; set; }
        /// <summary>
        /// Defaults to VAT when the sender leaves it unset.
        /// </summary>
        public string TaxScheme { get; set; } = "VAT";
    }
}
