/*
 * Layout kind: TableService as the zero default, QuickService or Delivery.
 */
namespace EvvaTra.MyEnums
{
    public enum enEntityLayoutType
    {
        TableService = 0,
        QuickService = 1,
        Delivery = 2
    }
}
