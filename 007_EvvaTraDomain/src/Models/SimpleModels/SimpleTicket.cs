/*
 * Mirrors the Ticket fields in a flat form in which totals, state fields, tags and logs are
 * strings and the Orders are SimpleOrder objects. It declares no table or key attributes. It has
 * none of Ticket's navigation properties, payments or delivery state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.SimpleModels
{
    public class SimpleTicket
    {
        public int Id { get; set; }
        public int BrTrId { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int TicketNumber { get; set; }
        public int TicketNumberDOB { get; set; }
        public string TicketFullNumber { get; set; }
        public DateTime DOB { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime LastOrderDate { get; set; }
        public DateTime LastPaymentDate { get; set; }
        public bool PreOrder { get; set; }
        public bool IsClosed { get; set; }
        public bool IsLocked { get; set; }
        /// <summary>
        /// The totals are strings here, while Ticket stores the same figures as decimals.
        /// </summary>
        public string TotalAmount { get; set; }
        public string TotalDiscount { get; set; }
        public string TotalAfterDiscount { get; set; }
        public string TotalTax { get; set; }
        public string TotalWithoutTax { get; set; }
        public string TotalWithTax { get; set; }
        public string TotalPaid { get; set; }
        public string RemainingAmount { get; set; }
        public int EntityId { get; set; }
        public int RevenueCenterId { get; set; }
        public int? ClientId { get; set; }
        public int TicketTypeId { get; set; }
        public int BranchId { get; set; }
        public int TerminalId { get; set; }
        public int CurrentTerminalId { get; set; }
        public string Note { get; set; }
        public string LastModifiedUserName { get; set; }
        public string TicketTags { get; set; }
        /// <summary>
        /// Ticket keeps these two as enums; here they are strings, so moving a value between the
        /// two types needs an explicit conversion.
        /// </summary>
        public string TicketStates { get; set; }
        public string TicketPaymentStates { get; set; }
        public string TicketLogs { get; set; }
        public bool TaxIncluded { get; set; }
        public int GuestCount { get; set; }

        /// <summary>
        /// Not initialised, so it is null until assigned, unlike the HashSet collections that
        /// Ticket creates in its constructor.
        /// </summary>
        public List<SimpleOrder> Orders { get; set; }
    }
}
