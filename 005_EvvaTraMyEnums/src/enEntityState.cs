namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Available, so a default value shows the entity as free.
    /// Occupied while a ticket on the entity is open, Available when none is. Locked shows a table
    /// as busy even with no ticket.
    /// </summary>
    public enum enEntityState
    {
        Available = 0,
        Occupied = 1,
        Locked = 2
    }
}
