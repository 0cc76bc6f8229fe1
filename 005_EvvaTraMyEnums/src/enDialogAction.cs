namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is None, so a default value means no action was chosen.
    /// SaveAndPrint is both the "Save &amp; Print" choice and the automatic receipt print; under None
    /// nothing is printed.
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
