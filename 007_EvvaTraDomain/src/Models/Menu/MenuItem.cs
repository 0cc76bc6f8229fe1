/*
 * Maps a sellable menu item to TblMenuItems. It links by id to one item group and one tax
 * template, and it owns its portions and its ingredient lines.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Inventory;
using EvvaTra.Domain.Models.Settings;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblMenuItems")]
    public class MenuItem
    {
        /// <summary>
        /// Empty HashSets keep the collections non-null on items created in code.
        /// </summary>
        public MenuItem()
        {
            menuItemPortions=new HashSet<MenuItemPortion>();
            Ingredients=new HashSet<MenuItemIngredient>();
        }
        [Key]
        public int Id { get; set; }

        public int MenuItemGroupId { get; set; }

        public int TaxTemplateId { get; set; }

        /// <summary>
        /// StringLength caps ItemCode at 100 characters for the column size and for validation.
        /// </summary>
        [StringLength(100)]
        public string ItemCode { get; set; }

        public string ItemName { get; set; }

        /// <summary>
        /// SeconfName is the second name that MenuItemPortion's local display properties read.
        /// </summary>
        public string SeconfName { get; set; }

        /// <summary>
        /// ItemCost is a float while the prices are decimal, so arithmetic that mixes them needs an
        /// explicit conversion.
        /// </summary>
        public float ItemCost { get; set; }

        public decimal NormalPortionPrice { get; set; }

        public bool IsOpenItem { get; set; }

        public bool IsActive { get; set; }

        public bool SamePriceForAllPortions { get; set; }

        public virtual MenuItemGroup menuItemGroup { get; set; }

        public virtual TaxTemplate taxTemplate { get; set; }

        public virtual ICollection<MenuItemPortion> menuItemPortions { get; set; }

        public virtual ICollection<MenuItemIngredient> Ingredients { get; set; }

    }
}
