/*
 * Gives a tax category ID and percent, with its own scheme defaulting to VAT.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class ClassifiedTaxCategory
    {
        public string ID { get; set; }
        public decimal Percent { get; set; }
        public TaxScheme taxScheme = new TaxScheme();
    }
}
