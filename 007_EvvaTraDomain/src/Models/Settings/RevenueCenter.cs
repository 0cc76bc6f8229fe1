/*
 * Maps a revenue center to TblRevenueCenters, with its names, an optional branch, and its
 * entities, entity layouts, tickets and ticket types, all of which start as empty sets.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Ticket;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblRevenueCenters")]
    public class RevenueCenter
    {
        public RevenueCenter()
        {
            Entities = new HashSet<Entity>();
            EntityLayouts = new HashSet<EntityLayout>();
            // The type is written as Ticket.Ticket because Ticket names both the imported
            // namespace and the type inside it.
            Tickets=new HashSet<Ticket.Ticket>();
            TicketTypes=new HashSet<Ticket.TicketType>();
        }
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// An int column separate from the Id key; nothing in this class ties the two together.
        /// </summary>
        public int RevenueCenterId { get; set; }
        public string Name { get; set; }

        public string LocalName { get; set; }

        public int? BranchId { get; set; }

        public virtual Branch Branch { get; set; }

        public virtual ICollection<Entity> Entities { get; set; }

        public virtual ICollection<EntityLayout> EntityLayouts { get; set; }

        public virtual ICollection<Ticket.Ticket> Tickets { get; set; }

        public virtual ICollection<Ticket.TicketType> TicketTypes { get; set; }
    }
}
