/*
 * Application event kinds numbered 0 to 11 in groups: start and login, the ticket's life, orders
 * and payment, then button clicks.
 */
namespace EvvaTra.MyEnums
{
    public enum enEventsType
    {
        AppLoading = 0,
        UserLogin = 1,
        UserLogout = 2,

        TicketOpened = 3,
        TicketClosed = 4,
        TicketStartSettle = 5,
        TicketTotalChanged = 6,

        OrderAdded = 7,
        OrderVoid = 8,
        ChangeAmountUpdated = 9,
        PaymentProcessed = 10,

        OnButtonClick = 11
    }

}
