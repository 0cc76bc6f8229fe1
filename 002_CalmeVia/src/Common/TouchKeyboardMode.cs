/*
 * Lists the touch keyboard modes, with explicit values 0 to 3.
 */
namespace CalmeVia.Common
{
    public enum TouchKeyboardMode
    {
        Auto = 0,
        Text = 1,
        Numeric = 2,
        None = 3,
    }
}
