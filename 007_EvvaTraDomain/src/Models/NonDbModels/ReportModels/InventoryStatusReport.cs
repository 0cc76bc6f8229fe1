/*
 * Holds one item's stock status row for a report: its code, two names, two group names, base unit,
 * quantity in hand and reorder level.
 */
namespace EvvaTra.Domain.Models.NonDbModels.ReportModels
{
    public class InventoryStatusReport
    {

        public int ItemId { get; set; }

        public string ItemCode { get; set; }

        public string ItemName { get; set; }

        public string ItemLocalName { get; set; }

        public string ItemGroupName { get; set; }

        public string ItemGroupLocalName { get; set; }

        public string BaseUnit { get; set; }
        public double QtyInHand { set; get; }
        public float ReOrderLevel { get; set; }
    }
}
