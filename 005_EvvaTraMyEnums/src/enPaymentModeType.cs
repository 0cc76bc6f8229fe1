/*
 * Payment means numbered 0 to 6, with Cash as the zero default and Wallet coming after Others.
 */
namespace EvvaTra.MyEnums
{
    public enum enPaymentModeType
    {
        Cash = 0,
        Cheque = 1,
        DebitCard = 2,
        CreditCard = 3,
        BankTransfer = 4,
        Others = 5,
        /// <summary>
        /// A phone wallet.
        /// </summary>
        Wallet = 6
    }
}
