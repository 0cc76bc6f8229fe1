/*
 * Maps one cash-book entry in TblCashBook: a cash flow with amount, value, dates, branch, terminal
 * and payment mode, which may also be tied to a client, ticket or booking.
 */
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Accounts
{
    [Table("TblCashBook")]
    public class CashBook
    {
        [Key]
        public int Id { get; set; }
        public enCashFlow CashFlow { get; set; }
        public int UserId { get; set; }
        public int ShiftId { get; set; }
        /// <summary>
        /// AccionAccounts fills DOB from the ticket and Date from the payment, so the two can
        /// differ.
        /// </summary>
        public DateTime DOB { get; set; }
        public DateTime Date { get; set; }
        public int IncreaseValue { get; set; }
        public decimal Amount { get; set; }
        public decimal Value { get; set; }
        public int BranchId { get; set; }
        public int TerminalId { get; set; }
        /// <summary>
        /// These three keys are nullable, so an entry can exist without a client, ticket or
        /// booking. PaymentModeId is not nullable, so every entry needs a payment mode.
        /// </summary>
        public int? ClientId { get; set; }
        public int? TicketId { get; set; }
        public int? EntityBookingId { get; set; }
        public int PaymentModeId { get; set; }
        public bool IsOpeningBank { get; set; }
        public string Note { get; set; }
        public int BrTrId { get; set; }
        public bool IsPulled { get; set; }

        public virtual Client Client { get; set; }
        public virtual Ticket.Ticket Ticket { get; set; }
        public virtual EntityBooking EntityBooking { get; set; }
        public virtual PaymentMode PaymentMode { get; set; }
    }
}
