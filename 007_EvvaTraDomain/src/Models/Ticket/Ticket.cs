/*
 * Maps a ticket: its numbering, dates, state enums and stored totals, and its links to an entity,
 * a revenue center, a ticket type, an optional client and an optional driver. It owns the Orders,
 * Payments, CashBookEntries and TicketCompliments collections. Orders, Payments and
 * TicketCompliments pair with the Ticket navigation on Order, Payment and TicketCompliment. The
 * non-nullable EntityId, RevenueCenterId and TicketTypeId make those three links required. Fields
 * in the Editing Temp region are NotMapped and hold their values only in memory.
 */
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Accounts;
namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblTickets")]
    public class Ticket
    {
        #region Constructor
        /// <summary>
        /// Initialises all four collections empty, so a new ticket can take orders, payments, cash
        /// book entries and compliments without null checks.
        /// </summary>
        public Ticket()
        {
            Orders = new HashSet<Order>();
            Payments = new HashSet<Payment>();
            CashBookEntries = new HashSet<CashBook>();
            TicketCompliments = new HashSet<TicketCompliment>();
        }
        #endregion
        public int Id { get; set; }
        /// <summary>
        /// New tickets default to "Cashier" as their source name; OrderSourceId is a separate
        /// non-nullable int with no navigation, and this class does not keep the two in step.
        /// </summary>
        public string OrderSourceName { get; set; } = "Cashier";

        public DateTime LastUpdateTime { get; set; }
        /// <summary>
        /// TicketNumber, TicketNumberDOB and TicketFullNumber are stored separately, as are VchNo
        /// and FullVchNo; the class does not build the full forms from the numbers.
        /// </summary>
        public int TicketNumber { get; set; }
        public int TicketNumberDOB { get; set; }
        public string TicketFullNumber { get; set; }
        public int VchNo { get; set; }
        public string FullVchNo { get; set; }
        public DateTime DOB { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime LastOrderDate { get; set; }
        public DateTime LastPaymentDate { get; set; }
        public bool PreOrder { get; set; }
        public bool IsClosed { get; set; }
        public bool IsLocked { get; set; }
        public bool IsPrinted { get; set; }
        /// <summary>
        /// The stored totals are independent decimal columns; no member here recalculates them from
        /// Orders or Payments.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalAfterDiscount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalWithoutTax { get; set; }
        public decimal TotalWithTax { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal RemainingAmount { get; set; }
        public int EntityId { get; set; }
        public int RevenueCenterId { get; set; }
        /// <summary>
        /// The attribute ties ClientId to the Client navigation, and because it is nullable a
        /// ticket can have no client.
        /// </summary>
        [ForeignKey("Client")]
        public int? ClientId { get; set; }
        public int TicketTypeId { get; set; }
        public int BranchId { get; set; }
        public int TerminalId { get; set; }
        public int CurrentTerminalId { get; set; }
        public string Note { get; set; }
        public string LastModifiedUserName { get; set; }
        public string TicketTags { get; set; }
        public enTicketState TicketStates { get; set; }
        public enTicketPaymentState TicketPaymentStates { get; set; }
        public enTicketDeliveryState TicketDeliveryState { get; set; }
        public string TicketLogs { get; set; }
        public bool TaxIncluded { get; set; }
        public int GuestCount { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
        public string QrCode { get; set; }
        /// <summary>
        /// Pairs with Driver by the convention of navigation name plus Id; null means no driver is
        /// set.
        /// </summary>
        public int? DriverId { get; set; }
        public string ChannelOrderId { get; set; }
        public string channelOrderDisplayId { get; set; }
        public int? IdFromSource { get; set; }
        public int OrderSourceId { get; set; }

        public virtual Employee Driver { get; set; }
        public virtual Entity Entity { get; set; }
        public virtual RevenueCenter RevenueCenter { get; set; }
        public virtual TicketType TicketType { get; set; }
        public virtual Client Client { get; set; }
        public virtual ICollection<Order> Orders { get; set; }
        public virtual ICollection<Payment> Payments { get; set; }
        public virtual ICollection<CashBook> CashBookEntries { get; set; }
        public virtual ICollection<TicketCompliment> TicketCompliments { get; set; }

        #region Editing Temp
        [NotMapped]
        public string ReportingStatus { get; set; }
        [NotMapped]
        public int StatusCode { get; set; }
        [NotMapped]
        public bool IsSuccess { get; set; }
        [NotMapped]
        public string WarningMessage { get; set; }
        [NotMapped]
        public string ErrorMessage { get; set; }
        #endregion

    }
}
