/*
 * Five ledger account kinds, with Asset as the zero default.
 */
namespace EvvaTra.MyEnums
{
    public enum enAccountType
    {
        Asset = 0,
        Liability = 1,
        Expense = 2,
        Revenue = 3,
        Equity = 4
    }

}
