/*
 * Holds one tax definition together with the amounts from applying it to a base amount.
 */
using EvvaTra.MyEnums;

namespace EvvaTra.Objects
{
    public class TaxObject
    {
        public int TaxId { get; set; }
        public string TaxName { get; set; }
        public enTaxType TaxType { get; set; }
        public decimal TaxRate { get; set; }


        /// <summary>
        /// These are plain settable values; nothing here derives them from TaxRate.
        /// </summary>
        public decimal AmountBeforeTax { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal AmountAfterTax { get; set; }
    }
}
