/*
 * Maps a layout that groups Entity rows and positions them through EntityLayoutItem rows, with
 * optional links to a ScreenMenu and a RevenueCenter. Entities pairs with Entity.EntityLayout, and
 * EntityLayoutDetails pairs with EntityLayoutItem.EntityLayout.
 */
using EvvaTra.Domain.Models.Menu;
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblEntityLayouts")]
    public class EntityLayout
    {
        #region Constructor
        /// <summary>
        /// Entity Layout Constructor
        /// </summary>
        public EntityLayout()
        {
            Entities = new HashSet<Entity>();
            EntityLayoutDetails = new HashSet<EntityLayoutItem>();
        }
        #endregion
        [Key]
        public int Id { get; set; }// Auto Number
        [StringLength(500)]
        public string Name { get; set; }
        [StringLength(500)]
        public string AlternateName { get; set; }
        public enEntityLayoutType EntityLayoutType { get; set; }
        public int? QsEntityId { get; set; }
        public int? DeliveryEntityId { get; set; }
        public string BackColor { get; set; }
        /// <summary>
        /// The id name is the navigation name plus Id, which is how EF pairs screenManuId with
        /// screenManu by convention.
        /// </summary>
        public int? screenManuId { get; set; }
        public virtual ScreenMenu screenManu { get; set; }
        public int? RevenueCenterId { get; set; }
        public virtual RevenueCenter RevenueCenter { get; set; }
        public virtual ICollection<Entity> Entities { get; set; }
        public virtual ICollection<EntityLayoutItem> EntityLayoutDetails { get; set; }
        /// <summary>
        /// New layouts collect the guest count unless this is switched off; rows loaded from the
        /// database take the stored value instead.
        /// </summary>
        public bool CollectGuestCount { get; set; } = true;
    }
}
