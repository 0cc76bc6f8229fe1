namespace EvvaTra.MyEnums
{
    /// <summary>
    /// Values start at 1, so a zero value is not a valid order type.
    /// </summary>
    public enum DeliverectOrderType
    {
        /// <summary>
        /// Pickup order
        /// </summary>
        Pickup = 1,
        /// <summary>
        /// Delivery order
        /// </summary>
        Delivery = 2,
        /// <summary>
        /// Dine-Eatin order
        /// </summary>
        EatIn = 3,
        /// <summary>
        /// Dine-Curbside order
        /// </summary>
        Curbside = 4,
    }
}
