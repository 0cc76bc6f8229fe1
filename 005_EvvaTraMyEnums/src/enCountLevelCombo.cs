/*
 * Two choices also found in enCountLevel, but with other numbers: Monthly is 1 here and 3 there.
 */
namespace EvvaTra.MyEnums
{
    public enum enCountLevelCombo
    {
        Daily = 0,        
        Monthly = 1
    }
}
