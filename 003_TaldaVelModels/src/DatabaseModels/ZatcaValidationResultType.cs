/*
 * Severity levels for validation results, numbered 0 to 2 from Info to Error.
 */
namespace TaldaVel.Models.DatabaseModels
{
    public enum ZatcaValidationResultType : int
    {
        Info,
        Warning,
        Error,
    }
}
