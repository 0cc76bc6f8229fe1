namespace EvvaTra.MyEnums
{
    /// <summary>
    /// All is zero and works as a filter value, not as a real order state: a print job mapping set
    /// to All does not filter on the state.
    /// New is a line not yet saved (kitchen prints of the save being made), including a void waiting
    /// to be saved; the save turns it into Submitted.
    /// </summary>
    public enum enOrderState
    {
        All = 0,
        New = 1,
        Submitted = 2
    }
}
