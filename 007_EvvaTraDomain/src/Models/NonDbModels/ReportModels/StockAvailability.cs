/*
 * Holds the quantity in hand of one inventory item at one branch.
 */
namespace EvvaTra.Domain.Models.NonDbModels.ReportModels
{
    public class StockAvailability
    {
        public int InventoryItemId { get; set; }

        public int BranchId { get; set; }

        public double QtyInHand { get; set; }
    }
}
