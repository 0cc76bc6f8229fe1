namespace EvvaTra.MyEnums
{
    /// <summary>
    /// All is zero and works as a filter value, not as a real sub-state.
    /// </summary>
    public enum enOrderSubState
    {
        All = 0,
        Normal = 1,
        Void = 2
    }
}
