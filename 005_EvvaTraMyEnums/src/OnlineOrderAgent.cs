/*
 * Online order agents numbered 1 to 3; a zero default names no agent.
 */
namespace EvvaTra.MyEnums
{
    public enum OnlineOrderAgent
    {
        Deliverect = 1,
        Jahez = 2,
        HungerStation = 3,
    }
}
