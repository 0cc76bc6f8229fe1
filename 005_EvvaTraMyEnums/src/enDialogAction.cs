namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is None, so a default value means no action was chosen.
    /// </summary>
    public enum enDialogAction
    {
        None = 0,
        Save = 1,
        SaveAndPrint = 2,
        Yes = 3,
        No = 4,
        Cancel = 5,
        Retry = 6
    };
}
