/*
 * Maps a named group of menu item portions to TblEligibleItemGroups. Promotions use the group on
 * both sides, through one collection for the buy role and one for the get role.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblEligibleItemGroups")]
    public class EligibleItemGroup
    {
        /// <summary>
        /// Starts every collection as an empty HashSet, so code can add to it on a new group
        /// without null checks.
        /// </summary>
        public EligibleItemGroup()
        {
            MenuItemPortions=new HashSet<MenuItemPortion>();
            BuyPromotionBxGxs=new HashSet<PromotionBxGx>();
            GetPromotionBxGxs=new HashSet<PromotionBxGx>();
        }
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string AltName { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Nullable, so a group row may have no type set.
        /// </summary>
        public enEligibilityGroupType? type { get; set; }
        public virtual ICollection<MenuItemPortion> MenuItemPortions { get; set; }
        /// <summary>
        /// Buy and get roles are kept as separate collections, so one group can serve either side
        /// of different promotions.
        /// </summary>
        public virtual ICollection<PromotionBxGx> BuyPromotionBxGxs { get; set; }
        public virtual ICollection<PromotionBxGx> GetPromotionBxGxs { get; set; }
    }
}
