/*
 * Holds only the ID of a referenced order.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class OrderReference
    {
        public string ID { get; set; }
    }
}
