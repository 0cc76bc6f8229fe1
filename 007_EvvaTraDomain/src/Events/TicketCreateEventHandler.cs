using EvvaTra.Domain.Models.Ticket;

namespace EvvaTra.Domain.Events
{
    /// <summary>
    /// Handler of ActionTickets.TicketCreatedEvent: the ticket just saved from an online order.
    /// </summary>
    public delegate void TicketCreateEventHandler(object sender, Ticket ticket);
}
