/*
 * Button shape; here Square is 0, the reverse of enDineInTableStyle.
 */
namespace EvvaTra.MyEnums
{
    public enum enMenuButtonStyle
    {
        Square = 0,
        Round = 1,
    }
}
