/*
 * Table style, with Round as the zero default, or Square.
 */
namespace EvvaTra.MyEnums
{
    public enum enDineInTableStyle
    {
        Round = 0,
        Square = 1
    }
}
