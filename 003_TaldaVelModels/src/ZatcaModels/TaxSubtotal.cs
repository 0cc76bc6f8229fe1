/*
 * Pairs taxable and tax amounts with a tax category created per instance.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class TaxSubtotal
    {
        public decimal TaxableAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public TaxCategory taxCategory = new TaxCategory();
    }
}
