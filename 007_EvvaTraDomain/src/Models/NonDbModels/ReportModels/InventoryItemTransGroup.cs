/*
 * Holds one quantity for one pair of transaction type and inventory item, for reports.
 */
namespace EvvaTra.Domain.Models.NonDbModels.ReportModels
{
    public class InventoryItemTransGroup
    {
        public int TransTypeId { get; set; }
        public int InventoryItemId { get; set; }
        public double Quantity { get; set; }
    }
}
