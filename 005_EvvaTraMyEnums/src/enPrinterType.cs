namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Normal, so a default value gives a standard printer.
    /// Normal is a Windows printer reached by its share name through the spooler, Port a printer
    /// on a serial (COM) port. Printing sends output only to these two; File and EscPos print
    /// nothing.
    /// </summary>
    public enum enPrinterType
    {
        Normal = 0,
        EscPos = 1,
        File = 2,
        Port = 3,
    }

}
