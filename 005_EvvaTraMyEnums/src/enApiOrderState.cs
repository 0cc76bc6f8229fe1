namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Zero is New, so a record left at its default value counts as a new order.
    /// </summary>
    public enum enApiOrderState
    {
        New = 0,
        Accepted = 1,
        OutForDelivery = 2,
        Delivered = 3,
        Canceled = 4,
        Rejected = 5,
        TimedOut = 6,
        /// <summary>
        /// The order was refunded (Jahez status "T").
        /// </summary>
        Refunded = 7
    }
}
