/*
 * Integration platform, Deliverect or Other; a zero default matches neither.
 */
namespace EvvaTra.MyEnums
{
    public enum IntegrationPlatform
    {
        Deliverect = 1,
        Other = 2,
    }
}
