namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is Payment, so a default value counts as outgoing money.
    /// </summary>
    public enum enPaymentType
    {
        Payment = 0,
        Receipt = 1
    }
}
