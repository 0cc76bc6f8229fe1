namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is None, so a default value applies no discount rule.
    /// </summary>
    public enum enBxGxDiscountType
    {
        None = 0,
        EqualOrHeigher = 1,
        EqualOrLower = 2,
    }

}
