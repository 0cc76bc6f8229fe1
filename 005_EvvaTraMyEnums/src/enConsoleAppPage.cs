/*
 * Console pages, grouped under comments by area; no value is written, so each page's number is its
 * position counted from 0. Adding a page anywhere but at the end shifts the number of every page
 * after it, so any number already stored would then point to a different page.
 */
namespace EvvaTra.MyEnums
{
    public enum enConsoleAppPage
    {
        //Masters
        Company,
        /// <summary>
        /// Company is 0, so Branch is 1, and a default page value reads as Company.
        /// </summary>
        Branch,
        RevenueCenter,
        Terminal,
        TicketType,
        Entity,
        EntityLayout,
        TaxTemplate,
        PaymentMode,
        Compliment,
        Promotion,
        Printer,
        PrintTemplate,
        PrintJob,
        Clients,
        ConsoleUserRole,

        //Employees
        UserRole,
        Employee,

        //Product
        ProductGroup,
        /// <summary>
        /// A page and a module can share a name but not a number: the Product page is 19, while
        /// enConsoleAppModule.Product is 2.
        /// </summary>
        Product,
        Modifier,
        EligibleItems,

        //Menu
        Menu,
        MenuCategory,

        //OrderSource
        OrderSource,
        OrderSourceSetup,

        //Inventory Masters
        InventoryItemUnit,
        InventoryItemGroup,
        InventoryItem,
        ProductionRecipe,
        MenuRecipe,

        //Inventory Transactions
        InventoryOpen,
        InventoryClose,
        InventoryStockAdjust,
        InventoryPurchase,
        InventoryRequest,
        InventoryTransfer,
        InventoryAccept,
        InventoryUsage,
        InventoryWaste,
        InventoryReceive,
        InventoryProduction,

        //Console pages added after InventoryProduction (41), so they run from 42 (Allowances) to
        //59 (SalesReports)
        Allowances,
        /// <summary>
        /// Quantity is 43 because it follows Allowances at 42.
        /// </summary>
        Quantity,
        Price,
        Area,
        PaymentTerms,
        Account,
        AccountCategory,
        AccountStatement,
        PurchaseInvoice,
        Firm,
        POSInvoice,
        NonFiscalRetail,
        NonFiscalCredit,
        POSCashMovement,
        Ledger,
        Ledger_Reconcile,
        POSReports,
        SalesReports
    }

}
