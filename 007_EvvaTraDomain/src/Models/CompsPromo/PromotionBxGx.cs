/*
 * Maps a promotion rule in TblPromotionBxGxs: a buy quantity from one eligible item group, a get
 * quantity from another, and the discount type and pricing that apply.
 */
using EvvaTra.Domain.Models.Menu;
using EvvaTra.MyEnums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.CompsPromo
{
    [Table("TblPromotionBxGxs")]
    public class PromotionBxGx
    {
        [Key]
        public int Id { get; set; }
        public int BuyQty { get; set; }
        public int BuyEligibleItemGroupId { get; set; }
        public int GetQty { get; set; }
        public int GetEligibleItemGroupId { get; set; }
        public enBxGxDiscountType DiscountType { get; set; }
        public enBxGxPricingMethod PricingMethod { get; set; }
        public decimal PricingValue { get; set; }
        public bool AutoApply { get; set; }

        /// <summary>
        /// Entity Framework pairs each navigation with the Id property that has the same name plus
        /// Id, which keeps the buy and get groups apart.
        /// </summary>
        public virtual EligibleItemGroup BuyEligibleItemGroup { get; set; }
        public virtual EligibleItemGroup GetEligibleItemGroup { get; set; }
    }
}
