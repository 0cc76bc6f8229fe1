/*
 * Carries a device key string that starts empty rather than null.
 */
namespace TaldaVel.Models.GatewayModels
{
    public class DeviceKeyResponse
    {
        public string DeviceKey { get; set; } = "";
    }
}
