namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is NoTax, so a default value adds no tax.
    /// </summary>
    public enum enTaxType
    {
        NoTax = 0,
        Inclusive = 1,
        Exclusive = 2
    }
}
