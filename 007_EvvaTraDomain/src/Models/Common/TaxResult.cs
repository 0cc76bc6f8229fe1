/*
 * Carries one tax's id, name, type and rate, together with the amount before tax, the tax amount
 * and the amount after tax.
 */
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Common
{
    public class TaxResult
    {
        public int TaxId { get; set; }
        public string TaxName { get; set; }
        public enTaxType TaxType { get; set; }
        public decimal TaxRate { get; set; }
        public decimal AmountBeforeTax { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal AmountAfterTax { get; set; }
    }
}
