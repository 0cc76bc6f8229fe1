/*
 * Carries the same order fields as Order in a flat form with no table mapping, but holds prices,
 * quantity, amounts and tax as strings instead of decimals. Any arithmetic on these values needs
 * parsing first.
 */
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.SimpleModels
{
    public class SimpleOrder
    {
        public int Id { get; set; }// Auto Number
        public int TicketId { get; set; }
        public int BranchId { get; set; }
        public int TerminalId { get; set; }
        public int MenuItemGroupId { get; set; }
        public int MenuItemId { get; set; }
        public string MenuItemName { get; set; }
        public string MenuItemAltName { get; set; }
        public int MenuItemPortionId { get; set; }
        public string PortionName { get; set; }
        public string PortionAltName { get; set; }
        public int PortionCount { get; set; }
        public string OrderPrice { get; set; }
        public string ModifierPrice { get; set; }//Sum of Modifier price of (first level modifiers)
        public string Price { get; set; }
        public string Quantity { get; set; }
        public bool Locked { get; set; }
        public string Amount { get; set; }
        /// <summary>
        /// These two start as empty strings while the other string amounts start as null, so a
        /// fresh order reports Discount as "" but Tax as null.
        /// </summary>
        public string Discount { get; set; } = "";
        public string AmountAfterDiscount { get; set; } = "";
        public string Tax { get; set; }
        public string AmountWithoutTax { get; set; }
        public string AmountWithTax { get; set; }
        public bool IncreaseInventory { get; set; }
        public int OrderNumber { get; set; }
        public string VoidReason { get; set; }
        public string StringTag { get; set; }
        /// <summary>
        /// The states stay typed enums here, unlike SimpleTicket, whose state fields are strings.
        /// </summary>
        public enOrderState OrderStates { get; set; }
        public enOrderSubState OrderSubStates { get; set; }
    }
}
