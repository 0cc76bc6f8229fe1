namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Pending, so a record left at its default value counts as pending.
    /// A new API order is Pending; it becomes TicketCreated when its ticket is saved.
    /// </summary>
    public enum enApiOrderSubState
    {
        Pending = 0,
        Received = 1,
        TicketCreated = 2,
        HandedOverToDeliveryBoy = 3,
    }
}
