/*
 * Declares an Events class whose only constructor does nothing.
 */
namespace EvvaTra.Domain.Events
{
    public class Events
    {
        public Events()
        {
        }
    }
}
