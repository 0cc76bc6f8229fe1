/*
 * A code and message pair that describes one warning.
 */
namespace TaldaVel.Models.GatewayModels
{
    public class WarningModel
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
