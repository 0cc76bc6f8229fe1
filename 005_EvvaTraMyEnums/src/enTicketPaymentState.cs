namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is UnPaid, so a default value reads as unpaid.
    /// Worked out from the payments: none paid is UnPaid, part of the total is PartiallyPaid, the
    /// whole total is FullyPaid.
    /// </summary>
    public enum enTicketPaymentState
    {
        UnPaid = 0,
        PartiallyPaid = 1,
        FullyPaid = 2
    }
}
