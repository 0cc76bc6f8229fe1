namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Payment, so a default value counts as outgoing money.
    /// A ticket payment is money coming in, a Receipt, which is also what a new Payment starts as.
    /// </summary>
    public enum enPaymentType
    {
        Payment = 0,
        Receipt = 1
    }
}
