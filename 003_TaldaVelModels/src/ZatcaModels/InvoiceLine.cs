/*
 * One invoice line: its ID, quantity and amount. The item, price and tax objects start empty and
 * ready to fill.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class InvoiceLine
    {
        public string ID { get; set; }
        public decimal InvoicedQuantity { get; set; }
        public decimal LineExtensionAmount { get; set; }
        public Item item = new Item();
        public Price price = new Price();
        public TaxTotal taxTotal = new TaxTotal();
    }
}
