/*
 * Holds a price amount, a base quantity, the EncludingVat flag and its own allowance or charge
 * object.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class Price
    {
        public decimal PriceAmount { get; set; }
        public decimal BaseQuantity { get; set; }
        public bool EncludingVat { get; set; }
        public AllowanceCharge allowanceCharge = new AllowanceCharge();
    }
}
