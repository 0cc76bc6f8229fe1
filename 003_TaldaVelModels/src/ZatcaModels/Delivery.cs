/*
 * Keeps actual and latest delivery dates as strings, not parsed dates.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class Delivery
    {
        public string ActualDeliveryDate { get; set; }
        public string LatestDeliveryDate { get; set; }
    }
}
