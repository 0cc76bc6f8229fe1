namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is System, so a default value gives the widest report level.
    /// System sees the whole branch (the master login has it), Terminal this terminal's records,
    /// User only the user's own.
    /// </summary>
    public enum enReportLevel
    {
        System= 0,
        Terminal = 1,
        User = 2
    }
}
