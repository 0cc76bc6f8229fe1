namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Others uses 999 to stay clear of the source numbers listed before it.
    /// Cashier is the till's own source, the one the start seeds; table, quick service and
    /// delivery screens find their default source by it.
    /// </summary>
    public enum enOrderSourceType
    {
        Cashier = 0,

        CallCenter = 1,
        Jahez = 2,
        Deliverect = 3,

        Others = 999
    }

}
