/*
 * Maps one menu item portion placed on a screen menu item to TblScreenMenuItemPortions, with its
 * own menu price and visibility.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblScreenMenuItemPortions")]
    public class ScreenMenuItemPortion
    {
        [Key]
        public int Id { get; set; }
        public int ScreenMenuItemId { get; set; }

        public int MenuItemPortionId { get; set; }
        public decimal MenuPrice { get; set; }

        /// <summary>
        /// UseMenuPrice and IsVisible are stored columns, and both start as true for rows created
        /// in code.
        /// </summary>
        public bool UseMenuPrice{ get; set; } = true;

        public bool IsVisible { get; set; } = true;

        [ForeignKey("ScreenMenuItemId")]
        public virtual ScreenMenuItem screenMenuItem { get; set; }

        [ForeignKey("MenuItemPortionId")]
        public virtual MenuItemPortion menuItemPortion { get; set; }
    }
}
