namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Free is 4, not 0, so a default value reads as WaitingForClean.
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
