/*
 * Stores one order received from an online channel, with gateway, agent and channel ids, state,
 * timestamps, customer details, totals and its ApiOrderItem lines. BranchId and OrderSourceId pair
 * with the Branch and OrderSource navigations, so by convention each is a required foreign key.
 * TicketId is nullable, so an order can be stored without a ticket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblApiOrders")]
    public class ApiOrder
    {
        public ApiOrder()
        {
            // Starting with an empty set lets items be added to a new order straight away.
            OrderItems = new HashSet<ApiOrderItem>();            
        }

        [Key]
        public int Id { get; set; }
        public int OrderNumber { get; set; }
        public int? TicketId { get; set; }
        public Guid GateWayOrderId { get; set; }
        /// <summary>
        /// Enums are stored as their integer values, so renumbering or reordering their members
        /// changes what existing rows mean.
        /// </summary>
        public OnlineOrderAgent onlineOrderAgent { get; set; }
        public string AgentOrderId { get; set; }
        public DeliverectIntegrationChannel DeliverectChannel { get; set; }
        public DeliverectOrderStatus deliverectOrderStatus { get; set; }
        public bool IsPendingToUpdateStatus { get; set; }
        public string ChannelOrderId { get; set; }
        public string channelOrderDisplayId { get; set; }
        public DateTime? pickupTime { get; set; }
        public DateTime? deliveryTime { get; set; }
        public int IdFromSource { get; set; }
        public int OrderSourceId { get; set; }
        public DateTime DOB { get; set; }

        public enApiOrderState OrderState { get; set; }
        public enApiOrderSubState OrderSubState { get; set; }
        /// <summary>
        /// Non-nullable, like DOB. EF maps DateTime to datetime by default, which can't hold
        /// DateTime's default value, so it must be set before saving. The accepted, received,
        /// delivered, pickup and delivery times can stay null.
        /// </summary>
        public DateTime OrderCreatedDate { get; set; }
        public DateTime? OrderAcceptedDate { get; set; }
        public DateTime? OrderReceivedDate { get; set; }
        public DateTime? OrderDeliveredDate { get; set; }
        public string PaymentMethod { get; set; }
        public string RefNo { get; set; }
        public virtual OrderSource OrderSource { get; set; }
        public int BranchId { get; set; }
        public virtual Branch Branch { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhoneNo { get; set; }
        /// <summary>
        /// No precision is configured for these totals, so EF's default decimal(18,2) keeps two
        /// decimal places.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalAmountAfterTax { get; set; }

        public string Note { get; set; }
        public virtual ICollection<ApiOrderItem> OrderItems { get; set; }
    }
}
