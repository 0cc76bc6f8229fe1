/*
 * Console modules numbered 1 to 14, with Reports set apart at 999; a zero default matches no
 * module.
 */
namespace EvvaTra.MyEnums
{
    public enum enConsoleAppModule
    {
        Masters = 1,
        Product = 2,
        Menu = 3,
        Ticket = 4,
        Employee = 5,
        Client = 6,
        Printing = 7,
        OrderSource = 8,
        InventoryMasters = 9,
        InventoryTransactions = 10,
        Accounts = 11,
        Purchases = 12,
        PointOfSales = 13,
        Ledgers = 14,
        Reports = 999,
    }
}
