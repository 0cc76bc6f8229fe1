namespace TaldaVel.Models.ZatcaModels
{
    /// <summary>
    /// One entry of a ResultCollection; nothing reads a member of it.
    /// </summary>
    public class Result
    {
    }
}
