/*
 * Maps a TblEntities row with its layout, revenue center, room type and tickets, plus display,
 * capacity, rent and open-state fields. The nullable ids make the layout, revenue center and room
 * type links optional. The Tickets collection pairs with the Entity navigation on Ticket.
 */
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblEntities")]
    public class Entity
    {
        #region Constructor
        public Entity()
        {
            // Fully qualified because the namespace EvvaTra.Domain.Models.Ticket is found before
            // the using directive, so a bare Ticket would name the namespace rather than the
            // class.
            Tickets = new HashSet<EvvaTra.Domain.Models.Ticket.Ticket>();
        }
        #endregion
        public int Id { get; set; }// Auto Number
        public int? Number { get; set; }
        /// <summary>
        /// Caps Name at 500 characters, both for validation and for the column size EF generates.
        /// </summary>
        [StringLength(500)]
        public string Name { get; set; }
        [StringLength(500)]
        public string AlternateName { get; set; }
        public enEntityType EntityType { get; set; }
        public int? RevenueCenterId { get; set; }
        public int? EntityLayoutId { get; set; }

        public int NumberOfBeds { get; set; }
        public int NumberOfSeats { get; set; }
        public string ForeColor { get; set; }
        public int FontSize { get; set; }
        public enEntityState EntityState { get; set; }
        public enEntitySubState EntitySubState { get; set; }
        public bool Opened { get; set; }
        /// <summary>
        /// No navigation property is declared for these two ids.
        /// </summary>
        public int? OpenedTermId { get; set; }
        public int? OrderSourceId { get; set; }
        public virtual EntityLayout EntityLayout { get; set; }
        public virtual RevenueCenter RevenueCenter { get; set; }
        public enDineInTableStyle TableStyle { get; set; }
        public decimal Rent { get; set; }
        public int? RoomTypeId { get; set; }
        public string Description { get; set; }
        public virtual RoomType RoomType { get; set; }
        public virtual ICollection<EvvaTra.Domain.Models.Ticket.Ticket> Tickets { get; set; }
    }
}
