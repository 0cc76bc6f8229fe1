/*
 * Gives a tax category ID, percent and exemption reason with its code, plus its own scheme whose
 * ID defaults to VAT.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class TaxCategory
    {
        public string ID { get; set; }
        public decimal Percent { get; set; }
        public string TaxExemptionReason { get; set; }
        public string TaxExemptionReasonCode { get; set; }
        public TaxScheme taxScheme = new TaxScheme();
    }
}
