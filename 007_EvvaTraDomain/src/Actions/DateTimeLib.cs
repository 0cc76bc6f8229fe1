namespace EvvaTra.Domain.Actions
{
    /// <summary>
    /// The date formats for SQL text (SqlDate and the others) of Public_Lib.Class_DateTime.
    /// </summary>
    public class DateTimeLib : Public_Lib.Class_DateTime
    {
    }
}
