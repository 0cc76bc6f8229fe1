namespace TaldaVel.Models.ZatcaModels
{
    /// <summary>
    /// One entry of the "errors" list of an ErrorResponse.
    /// </summary>
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
