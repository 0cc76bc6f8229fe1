/*
 * Delivery stages; number order is not stage order, as ReadyToPickup (4) and Finalized (5) come
 * after Canceled (3).
 */
namespace EvvaTra.MyEnums
{
    public enum enTicketDeliveryState
    {
        New = 0,
        AssignedToDriver = 1,
        Delivered = 2,
        Canceled = 3,
        ReadyToPickup = 4,
        Finalized = 5,

    }
}
