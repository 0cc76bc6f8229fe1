/*
 * Four flat-style values, 0 to 3, with Flat as the zero default.
 */
namespace EvvaTra.MyEnums
{
    public enum enFlatStyle
    {
        Flat = 0,
        Popup = 1,
        Standard = 2,
        System = 3
    }
}
