/*
 * Declares an empty public class with no members or behaviour.
 */
namespace TaldaVel.Models
{
    public class Class1
    {
    }
}
