/*
 * A code and message pair that describes one error.
 */
namespace TaldaVel.Models.GatewayModels
{
    public class ErrorModel
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
