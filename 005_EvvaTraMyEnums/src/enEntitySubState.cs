namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Free is 4, not 0, so a default value reads as WaitingForClean.
    /// Locked is a table held open by a terminal (OpenedTermId): other terminals may not take
    /// orders on it, and its tile shows a lock.
    /// </summary>
    public enum enEntitySubState
    {
        WaitingForClean = 0,
        WaitingForOrder = 1,
        WaitingForPayment = 2,
        Locked = 3,
        Free = 4
    }
}
