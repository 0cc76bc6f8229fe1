/*
 * Maps one priced portion of a menu item to TblMenuItemPortions, with a barcode, a multiplier,
 * nine modifier group id slots, eligibility groups and ingredient lines. The unmapped display
 * properties build strings from the portion and its loaded menuItem. When menuItem is null they
 * fall back to the portion's own name, and a portion named exactly "Normal" shows only the item
 * name. Because of this, menuItem must be loaded first, and for DisplayCodeNameCat its group as
 * well.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Inventory;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblMenuItemPortions")]
    public class MenuItemPortion
    {
        /// <summary>
        /// Not stored, so it is true again on every instance that is created or loaded.
        /// </summary>
        [NotMapped]
        public bool IsVisible { get; set; } = true;

        public MenuItemPortion()
        {
            EligibleItemGroups=new HashSet<EligibleItemGroup>();
            Ingredients = new HashSet<MenuItemIngredient>();
        }
        
        [Key]
        public int Id { get; set; }
        public string PortionName { get; set; }

        public string PortionAltName { get; set; }
        public int MenuItemId { get; set; }

        public string Barcode { get; set; }

        public float Multiplier { get; set; }

        public decimal Price { get; set; }


        /// <summary>
        /// Nine fixed int slots rather than a collection, with no foreign key attributes.
        /// </summary>
        public int ModifierGroupId1 { get; set; }
        public int ModifierGroupId2 { get; set; }
        public int ModifierGroupId3 { get; set; }
        public int ModifierGroupId4 { get; set; }
        public int ModifierGroupId5 { get; set; }
        public int ModifierGroupId6 { get; set; }
        public int ModifierGroupId7 { get; set; }
        public int ModifierGroupId8 { get; set; }
        public int ModifierGroupId9 { get; set; }

        [ForeignKey("MenuItemId")]
        public virtual MenuItem menuItem { get; set; }

        public virtual ICollection<EligibleItemGroup> EligibleItemGroups { get; set; }

        public virtual ICollection<MenuItemIngredient> Ingredients { get; set; }

        [NotMapped]
        public string DisplayName
        {
            get
            {
                // Example: item "Burger" with portion "Large" gives "Burger Large", and with
                // portion "Normal" gives "Burger". The comparison is exact and case-sensitive.
                return menuItem == null ? PortionName :
                    PortionName == "Normal" ? menuItem.ItemName : $"{menuItem.ItemName} {PortionName}";
            }
        }

        [NotMapped]
        public string DisplayLocalName
        {
            get
            {
                // Tests PortionName, not PortionAltName, against "Normal", so a Normal portion
                // shows only SeconfName.
                return menuItem == null ? PortionAltName :
                    PortionName == "Normal" ? menuItem.SeconfName : $"{menuItem.SeconfName} {PortionAltName}";

            }
        }

        [NotMapped]
        public string DisplayNameWithItemCode
        {
            get
            {
                return menuItem == null ? PortionName :
                    PortionName == "Normal"
                        ? $"{menuItem.ItemName} [{menuItem.ItemCode}]"
                        : $"{menuItem.ItemName} {PortionName} [{menuItem.ItemCode}]";
            }
        }

        [NotMapped]
        public string DisplayLocalNameWithItemCode
        {
            get
            {
                return menuItem == null ? PortionAltName :
                    PortionName == "Normal" ? $"{menuItem.SeconfName} [{menuItem.ItemCode}]" : $"{menuItem.SeconfName} {PortionAltName} [{menuItem.ItemCode}]";

            }
        }

        [NotMapped]
        public bool IsNew { get; set; }

        [NotMapped]
        public string DisplayCodeNameCat
        {
            get
            {
                // Example: code "B1", item "Burger", portion "Large" and group "Mains" give "B1 -
                // Burger Large [Mains]". If menuItemGroup is not loaded, the brackets stay empty.
                return menuItem == null ? PortionName :
                    PortionName == "Normal" ? $"{menuItem.ItemCode} - {menuItem.ItemName} [{menuItem.menuItemGroup?.GroupName}]" : $"{menuItem.ItemCode} - {menuItem.ItemName} {PortionName} [{menuItem.menuItemGroup?.GroupName}]";
            }

        }
    }
}
