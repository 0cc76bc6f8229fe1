/*
 * Eligibility covers all items, the zero default, or only selected items.
 */
namespace EvvaTra.MyEnums
{
    public enum enEligibilityGroupType
    {
        AllItems = 0,
        SelectedItems = 1
    }
}
