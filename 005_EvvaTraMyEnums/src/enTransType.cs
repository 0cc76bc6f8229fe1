namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Inventory transaction types, stored as the TypeId of the seeded transaction types. Numbers
    /// start at 1: reports read type 0 as every type and types 1 and 2 as the opening and closing
    /// counts, and Sale is 12, the type of the daily consumption voucher.
    /// </summary>
    public enum enTransType
    {
        Open = 1,
        Close = 2,
        PurchaseInvoice = 3,
        PurchaseReturn = 4,
        Request = 5,
        Receive = 6,
        TransferIn = 7,
        TransferOut = 8,
        Production = 9,
        Waste = 10,
        Usage = 11,
        Sale = 12,
        ClientPayment = 13,
        VendorPayment = 14,
        StartingBank = 15,
    }
}
