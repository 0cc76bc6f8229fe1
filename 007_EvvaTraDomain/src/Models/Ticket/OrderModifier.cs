/*
 * Stores the modifiers chosen for an order as a tree: each row points to a ModifierGroupItem and
 * optionally to a parent OrderModifier, and ChildOrdereModifiers holds the rows beneath it. A row
 * with a null ParentOrderModifierId sits at the top of its tree. The text fields and
 * HasChildModifier are NotMapped, so they are neither loaded from nor saved to the database.
 */
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblOrderModifiers")]
    public class OrderModifier
    {
        #region Constructor
        public OrderModifier()
        {
            ChildOrdereModifiers = new HashSet<OrderModifier>();
        }
        #endregion
        [Key]
        public int Id { get; set; }// Auto Number
        /// <summary>
        /// Nullable, so a modifier row can be stored without an OrderId.
        /// </summary>
        public int? OrderId { get; set; }
        public int ModifierGroupId { get; set; }

        [ForeignKey("ModifierGroupItem")]
        public int ModifierGroupItemId { get; set; }
        public int MenuItemPortionId { get; set; }
        public int ParentMenuItemPortionId { get; set; }
        public DateTime? DOB { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public int BranchId { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
        public virtual Order Order { get; set; }

        public virtual ModifierGroupItem ModifierGroupItem { get; set; }

        [ForeignKey("ParentOrderModifier")]
        public int? ParentOrderModifierId { get; set; }
        public virtual OrderModifier ParentOrderModifier { get; set; }
        public virtual ICollection<OrderModifier> ChildOrdereModifiers { get; set; }

        /// <summary>
        /// Not derived from ChildOrdereModifiers; it stays false until code sets it.
        /// </summary>
        [NotMapped]
        public bool HasChildModifier { get; set; }
        [NotMapped]
        public string OrderModifierText { get; set; }

        [NotMapped]
        public string OrderModifierLocalText { get; set; }
    }
}
