namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Numbers rise through the order's life with gaps left between them, so new states can fit in
    /// between.
    /// </summary>
    public enum DeliverectOrderStatus
    {
        /// <summary>
        /// Order payload successfully parsed for internal use. 
        /// </summary>
        Parsed = 1,
        /// <summary>
        /// Order received and is waiting for confirmation by the brand. 
        /// </summary>
        New = 10,
        /// <summary>
        /// Order accepted by partner, ready to be sent to the POS prints (kitchen, bar). 
        /// </summary>
        Accepted = 20,
        /// <summary>
        /// Send to POS and printed on the POS (if applicable). 
        /// </summary>
        Printed = 40,
        /// <summary>
        /// You start preparing the order (if not automatically sent to POS).
        /// </summary>
        Preparing = 50,
        /// <summary>
        /// The order has been prepared and is ready to be delivered to the courier of cutomer. 
        /// </summary>
        Prepared = 60,
        /// <summary>
        /// The order is picked up for pickup orders. 
        /// </summary>
        PickupReady = 70,
        /// <summary>
        /// Order is finalized by the brand.
        /// </summary>
        Finalized = 90,
        /// <summary>
        /// Order being cancelled by brand. 
        /// </summary>
        Cancel = 100,
        /// <summary>
        /// Order is cancelled. 
        /// </summary>
        Canceled = 110,
        /// <summary>
        /// Delivery fails. 
        /// </summary>
        Failed = 120,
    }
}
