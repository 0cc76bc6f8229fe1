/*
 * Logs a timestamped note against an order and its ticket; both ids are non-nullable, so each
 * track entry needs an Order and a Ticket.
 */
using EvvaTra.Domain.Models.Menu;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblOrderTracks")]
    public class OrderTrack
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public int OrderId { get; set; }
        public int TicketId { get; set; }
        public DateTime EntryDateTime { get; set; }
        public string Note { get; set; }
        public virtual Order Order { get; set; }
        public virtual Ticket Ticket { get; set; }
    }
}
