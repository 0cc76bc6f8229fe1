/*
 * Kinds of menu node, numbered 1 to 5, so a zero default matches none of them.
 */
namespace EvvaTra.MyEnums
{
    public enum CalmeViaType
    {
        MenuItem = 1,
        PortionSelector = 2,
        Portion = 3,
        ModifierGroup = 4,
        ModifierGroupItem = 5,
    }
}
