/*
 * Names a ticket type with an alternate name and an active flag, and lists its RevenueCenter rows;
 * it declares no collection of tickets, although Ticket.TicketTypeId references it.
 */
using EvvaTra.Domain.Models.Settings;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblTicketTypes")]
    public class TicketType
    {
        #region Constructor
        public TicketType()
        {
            // Starts empty, so revenue centers can be added to a new type without a null check.
            RevenueCenters = new HashSet<EvvaTra.Domain.Models.Settings.RevenueCenter>();
        }
        #endregion
        [Key]
        public int Id { get; set; }// Auto Number
        public string Name { get; set; }
        public string AltName { get; set; }
        public bool IsActive { get; set; }
        public virtual ICollection<EvvaTra.Domain.Models.Settings.RevenueCenter> RevenueCenters { get; set; }
    }
}
