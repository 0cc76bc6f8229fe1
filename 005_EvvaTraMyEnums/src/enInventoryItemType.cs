/*
 * Inventory item kinds 0 to 3, with plain Inventory as the zero default.
 */
namespace EvvaTra.MyEnums
{
    public enum enInventoryItemType
    {
        Inventory = 0,
        InventoryProduction = 1,
        SemiFinished = 2,
        SubItem = 3
    }

}
