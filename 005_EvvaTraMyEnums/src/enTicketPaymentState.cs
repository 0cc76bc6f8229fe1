namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is UnPaid, so a default value reads as unpaid.
    /// </summary>
    public enum enTicketPaymentState
    {
        UnPaid = 0,
        PartiallyPaid = 1,
        FullyPaid = 2
    }
}
