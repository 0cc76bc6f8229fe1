namespace EvvaTra.MyEnums
{
    /// <summary>
    /// All is zero and works as a filter value, not as a real client kind.
    /// Customer is every customer, those the cashier picks and those the Setup page lists.
    /// </summary>
    public enum enClientType
    {
        All = 0,
        Customer = 1,
        Vendor = 2
    }
}
