namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is New, so a default value reads as a new ticket.
    /// New is a ticket with no orders yet (closing it saves nothing), NewOrders one with orders
    /// added but not saved, and Submitted one that the domain has saved (the bill prints only
    /// then).
    /// </summary>
    public enum enTicketState
    {
        New = 0,
        NewOrders = 1,
        Submitted = 2
    }
}
