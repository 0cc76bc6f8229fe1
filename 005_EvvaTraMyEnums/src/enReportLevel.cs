namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is System, so a default value gives the widest report level.
    /// </summary>
    public enum enReportLevel
    {
        System= 0,
        Terminal = 1,
        User = 2
    }
}
