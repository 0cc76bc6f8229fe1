/*
 * Maps a client in TblClients with contact details, a client type, a credit limit and a TRN, plus
 * the client's tickets and payments.
 */
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Clients
{
    [Table("TblClients")]
    public class Client
    {
        /// <summary>
        /// Both collections start empty, so a new client can take tickets or payments without a
        /// null check.
        /// </summary>
        public Client()
        {
            Tickets = new HashSet<Ticket.Ticket>();
            Payments = new HashSet<Payment>();
        }

        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public enClientType ClientType { get; set; }
        public string Address { get; set; }
        public string ContactNumber { get; set; }
        public string Email { get; set; }
        public string Identity { get; set; }
        /// <summary>
        /// Not nullable, so a client saved without a limit gets 0.
        /// </summary>
        public decimal CreditLimit { get; set; }
        public string TRN { get; set; }

        public virtual ICollection<Ticket.Ticket> Tickets { get; set; }
        public virtual ICollection<Payment> Payments { get; set; }
    }
}
