namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Normal, so a default value gives a standard printer.
    /// </summary>
    public enum enPrinterType
    {
        Normal = 0,
        EscPos = 1,
        File = 2,
        Port = 3,
    }

}
