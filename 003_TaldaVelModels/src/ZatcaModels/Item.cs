/*
 * Describes an invoiced item by name and buyer, seller and standard identifiers; each instance
 * gets its own tax category object.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class Item
    {
        public string Name { get; set; }
        public string BuyersItemIdentificationID { get; set; }
        public string SellersItemIdentificationID { get; set; }
        public string StandardItemIdentificationID { get; set; }
        public ClassifiedTaxCategory classifiedTaxCategory = new ClassifiedTaxCategory();
    }
}
