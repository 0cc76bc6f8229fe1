namespace EvvaTra.MyEnums
{
    /// <summary>
    /// All is zero and works as a filter value, not as a real order state.
    /// </summary>
    public enum enOrderState
    {
        All = 0,
        New = 1,
        Submitted = 2
    }
}
