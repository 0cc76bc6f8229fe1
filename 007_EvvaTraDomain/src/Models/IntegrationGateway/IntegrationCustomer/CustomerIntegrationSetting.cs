/*
 * Holds one customer's settings for an external integration platform: account, client and secret
 * values, plus separate testing and production API URIs next to the chosen IntegrationMode.
 */
namespace EvvaTra.Domain.Models.IntegrationGateway.IntegrationCustomer
{
    public class CustomerIntegrationSetting
    {
        public int CustomerId { get;set; }
        public MyEnums.IntegrationPlatform IntegrationPlatform { get; set; }
        public MyEnums.IntegrationMode IntegrationMode { get; set; }
        public string IntegrationApiUriTesting { get; set; }
        public string IntegrationApiUriProduction { get; set; }

        public string PlatformAccountId { get;set; }
        public string PlatformClientId { get;set; }
        public string PlatformSecret { get;set; }
    }
}
