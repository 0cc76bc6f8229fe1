/*
 * BxGx pricing methods, with Free as the zero default, ahead of FixedAmount and Percentage.
 */
namespace EvvaTra.MyEnums
{
    public enum enBxGxPricingMethod
    {
        Free = 0,
        FixedAmount = 1,
        Percentage = 2,
    }

}
