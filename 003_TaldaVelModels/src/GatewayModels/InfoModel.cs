/*
 * A code and message pair that describes one informational note.
 */
namespace TaldaVel.Models.GatewayModels
{
    public class InfoModel
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
