/*
 * Counting periods with None at zero, then Daily, Weekly and Monthly.
 */
namespace EvvaTra.MyEnums
{
    public enum enCountLevel
    {
        None = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
}
