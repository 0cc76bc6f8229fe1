/*
 * Payment save state, with New as the zero default, then Submitted.
 */
namespace EvvaTra.MyEnums
{
    public enum enPaymentState
    {
        New = 0,
        Submitted = 1,
    }
}
