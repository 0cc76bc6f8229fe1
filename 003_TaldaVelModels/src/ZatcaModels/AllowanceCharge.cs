namespace TaldaVel.Models.ZatcaModels
{
    public class AllowanceCharge
    {
        /// <summary>
        /// True for a charge, false for an allowance (a discount).
        /// </summary>
        public bool ChargeIndicator { get; set; }
        public string AllowanceChargeReason { get; set; }
        public string AllowanceChargeReasonCode { get; set; }
        public decimal Amount { get; set; }
        public decimal BaseAmount { get; set; }
        public TaxCategory taxCategory = new TaxCategory();
    }
}
