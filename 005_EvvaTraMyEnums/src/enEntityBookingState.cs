/*
 * Booking states from New at zero through CheckedOut, with Cancelled at 4.
 */
namespace EvvaTra.MyEnums
{
    public enum enEntityBookingState
    {
        New = 0,
        Confirmed = 1,
        CheckedIn = 2,
        CheckedOut = 3,
        Cancelled = 4
    }
}
