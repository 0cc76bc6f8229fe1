/*
 * One line of an ApiOrder, with copied menu item and portion ids and names, price parts, quantity,
 * amounts and a note. The constructor starts ApiOrderModifiers empty so modifier groups can be
 * added at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblApiOrderItems")]
    public class ApiOrderItem
    {
        public ApiOrderItem()
        {
            ApiOrderModifiers = new HashSet<ApiOrderModifier>();
        }
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// ApiOrderId together with the ApiOrder navigation forms a required foreign key, so every
        /// item belongs to one order.
        /// </summary>
        public int ApiOrderId { get; set; }
        public virtual ApiOrder ApiOrder { get; set; }
        /// <summary>
        /// MenuItemId and MenuItemPortionId have no navigation, so no foreign key ties them to menu
        /// rows.
        /// </summary>
        public int MenuItemId { get; set; }
        public string MenuItemName { get; set; }
        public string MenuItemLocalName { get; set; }
        public int MenuItemPortionId { get; set; }
        public string PortionName { get; set; }
        public string PortionLocalName { get; set; }
        public decimal OrderPrice { get; set; }
        public decimal ModifierPrice { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public decimal AmountAfterDiscount { get; set; }
        public decimal Tax { get; set; }
        public decimal AmountWithoutTax { get; set; }
        public decimal AmountWithTax { get; set; }
        public string Note { get; set; }
        public virtual ICollection<ApiOrderModifier> ApiOrderModifiers { get; set; }
    }
}
