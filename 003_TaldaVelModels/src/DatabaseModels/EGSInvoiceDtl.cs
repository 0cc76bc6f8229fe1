using System;

namespace TaldaVel.Models.DatabaseModels
{
    /// <summary>
    /// One invoice line, tied to its invoice header by TrId.
    /// </summary>
    public class EGSInvoiceDtl
    {
        public Guid UID { get; set; }
        public int TrId { get; set; }
        public decimal Qty { get; set; }
        /// <summary>
        /// ExcludeVat and TaxRate are stored apart, so a line can carry a rate yet be marked as
        /// excluded.
        /// </summary>
        public decimal TaxRate { get; set; }
        public bool ExcludeVat { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public string ItemName { get; set; } = string.Empty;
        public string TaxId { get; set; } = string.Empty;
        public string DiscountReason { get; set; } = string.Empty;

        //Notice that these are at Line Level because at Invoice Level it has to match one of the lines (Scheme=VAT, Zero Rated, Exempt)
        public string TaxExcemptReason { get; set; } = string.Empty;
        public string TaxExcemptReasonCode { get; set; } = string.Empty;
    }
}
