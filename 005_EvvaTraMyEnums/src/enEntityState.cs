namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Available, so a default value shows the entity as free.
    /// </summary>
    public enum enEntityState
    {
        Available = 0,
        Occupied = 1,
        Locked = 2
    }
}
