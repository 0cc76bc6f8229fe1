/*
 * Maps one order line of a Ticket: the menu item and portion with their names, the pricing and
 * amount columns, the states and a set of OrderModifier rows. The non-nullable TicketId ties every
 * order to a ticket, and OrderModifiers pairs with OrderModifier.Order. The display names and
 * editing fields are NotMapped, so they exist only in memory and are empty or default after a
 * reload.
 */
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblOrders")]
    public class Order
    {
        #region Constructor
        /// <summary>
        /// Starts OrderModifiers empty, so modifiers can be added to a new order without a null
        /// check.
        /// </summary>
        public Order()
        {
            OrderModifiers = new HashSet<OrderModifier>();
        }
        #endregion
        [Key]
        public int Id { get; set; }// Auto Number
        public int LocalId { get; set; }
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
        /// <summary>
        /// OrderPrice, ModifierPrice and Price are separate stored columns; the class does not
        /// compute Price from the other two.
        /// </summary>
        public decimal OrderPrice { get; set; }
        public decimal ModifierPrice { get; set; }//Sum of Modifier price of (first level modifiers)
        public decimal Price { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities can be stored, unlike PortionCount and the modifier
        /// Quantity, which are ints.
        /// </summary>
        public decimal Quantity { get; set; }
        public bool Locked { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public decimal AmountAfterDiscount { get; set; }
        public decimal Tax { get; set; }
        public decimal AmountWithoutTax { get; set; }
        public decimal AmountWithTax { get; set; }
        public bool IncreaseInventory { get; set; }
        public int OrderNumber { get; set; }
        public string VoidReason { get; set; }
        public string StringTag { get; set; }
        public string CreatingUserName { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastUpdateDateTime { get; set; }
        /// <summary>
        /// DOB, BrTrId and IsPulled also appear, with the same names, on Ticket, Payment,
        /// OrderModifier and BusinessDate.
        /// </summary>
        public DateTime DOB { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
        public enOrderState OrderStates { get; set; }
        public enOrderSubState OrderSubStates { get; set; }

        /// <summary>
        /// Defaults to an empty string, so display code gets "" rather than null when nothing has
        /// been set.
        /// </summary>
        [NotMapped]
        public string DisplayItemName { get; set; } = "";
        [NotMapped]
        public string DisplayPortionName { get; set; } = "";

        public virtual Ticket Ticket { get; set; }
        public virtual ICollection<OrderModifier> OrderModifiers { get; set; }

        public string Note { get; set; }

        #region Editing Temp Vars
        [NotMapped]
        public enOrderState PreOrderStates { get; set; }
        [NotMapped]
        public enOrderSubState PreOrderSubStates { get; set; }
        [NotMapped]
        public int SplitFromOrderId { get; set; }
        [NotMapped]
        public Domain.Objects.OrderTag OrderTag { get; set; }
        #endregion
    }
}
