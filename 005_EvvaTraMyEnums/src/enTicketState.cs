namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is New, so a default value reads as a new ticket.
    /// </summary>
    public enum enTicketState
    {
        New = 0,
        NewOrders = 1,
        Submitted = 2
    }
}
