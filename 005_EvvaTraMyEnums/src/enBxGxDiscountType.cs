namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is None, so a default value applies no discount rule.
    /// None is not a choice for a promotion: the setup list hides it and saving refuses it.
    /// </summary>
    public enum enBxGxDiscountType
    {
        None = 0,
        EqualOrHeigher = 1,
        EqualOrLower = 2,
    }

}
