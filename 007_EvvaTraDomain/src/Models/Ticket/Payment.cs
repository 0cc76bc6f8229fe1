/*
 * Records one payment's amount and tendered amount through a PaymentMode, optionally tied to a
 * client, a ticket or an entity booking through nullable ids. ModeName is NotMapped, so it is
 * filled in memory only.
 */
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Ticket
{
    [Table("TblPayments")]
    public class Payment
    {
        #region Constructor
        /// <summary>
        /// Every new payment starts as a Receipt; when EF loads an existing row it overwrites this
        /// with the stored value.
        /// </summary>
        public Payment()
        {
            this.PaymentType = enPaymentType.Receipt;
        }
        #endregion
        [Key]
        public int Id { get; set; }// Auto Number
        public int BranchId { get; set; }
        public int TerminalId { get; set; }
        public int? ClientId { get; set; }
        public int? TicketId { get; set; }
        public int? EntityBookingId { get; set; }
        public int PaymentModeId { get; set; }
        public enPaymentState PaymentState { get; set; }
        public DateTime DOB { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public decimal TenderedAmount { get; set; }
        /// <summary>
        /// No navigation property is declared for UserId.
        /// </summary>
        public int UserId { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }
        public enPaymentType PaymentType { get; set; }
        public virtual Client Client { get; set; }
        public virtual Ticket Ticket { get; set; }
        public virtual EntityBooking EntityBooking { get; set; }
        public virtual PaymentMode PaymentMode { get; set; }
        [NotMapped]
        public string ModeName { get; set; }
    }
}
