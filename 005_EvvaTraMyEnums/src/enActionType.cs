/*
 * Six action kinds numbered 0 to 5, with ExecutePrintJob as the zero default.
 */
namespace EvvaTra.MyEnums
{
    public enum enActionType
    {
        ExecutePrintJob = 0,
        CreateTicket = 1,
        AddOrder = 2,
        CloseTicket = 3,
        LoadTicket = 4,
        DisplayTicket = 5,
    }
}
