/*
 * Holds total tax, a rounding amount and a single subtotal, not a list.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class TaxTotal
    {
        public decimal TaxAmount { get; set; }
        public decimal RoundingAmount { get; set; }
        public TaxSubtotal TaxSubtotal = new TaxSubtotal();
    }
}
