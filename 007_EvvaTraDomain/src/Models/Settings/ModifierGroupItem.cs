/*
 * Maps one entry of a modifier group to TblModifierGroupItems. It links the entry to a menu item
 * portion and gives it a price option and a default quantity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Menu;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblModifierGroupItems")]
    public class ModifierGroupItem
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; }

        public string AlternateName { get; set; }

        /// <summary>
        /// The ForeignKey attribute names the ModifierGroup navigation, which ties this id to that
        /// property.
        /// </summary>
        [ForeignKey("ModifierGroup")]
        public int ModifierGroupId { get; set; }

        public int MenuItemPortionId { get; set; }

        public bool UseItemPrice { get; set; }

        public decimal Price { get; set; }

        public int DefaultQuantity { get; set; }

        public virtual ModifierGroup ModifierGroup { get; set; }

        public virtual MenuItemPortion MenuItemPortion { get; set; }
    }
}
