/*
 * Direction of cash, in or out; a zero default reads as CashIn.
 */
namespace EvvaTra.MyEnums
{
    public enum enCashFlow
    {
        CashIn = 0,
        CashOut = 1
    }
}
