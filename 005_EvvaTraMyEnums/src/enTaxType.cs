namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is NoTax, so a default value adds no tax.
    /// Inclusive takes the tax out of a price that already holds it (a new template and the sample
    /// VAT at 15 % are Inclusive); Exclusive adds the tax on top and is reported to ZATCA as VAT
    /// excluded. ZATCA reporting refuses a NoTax item as a zero tax invoice.
    /// </summary>
    public enum enTaxType
    {
        NoTax = 0,
        Inclusive = 1,
        Exclusive = 2
    }
}
