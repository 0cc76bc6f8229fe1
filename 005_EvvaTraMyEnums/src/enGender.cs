/*
 * Gender values with Female at zero, so a default value reads as Female.
 */
namespace EvvaTra.MyEnums
{
    public enum enGender
    {
        Female = 0,
        Male = 1,
        Others = 2
    }
}
