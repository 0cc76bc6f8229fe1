/*
 * Records one invoice reporting result for a ticket: status, messages, success flag, status code,
 * invoice UID, hash and ZatcaPIH value, submission time, seller name, VAT number and address, and
 * validation result.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;
using EvvaTra.Domain.Models.Settings;

namespace EvvaTra.Domain.Models.Zatca
{
    [Table("TblZatcaResponse")]
    public class ZatcaResponse
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Nullable and without a navigation, so no foreign key links the row to a ticket.
        /// TicketNumber and TicketFullNumber keep their own copies.
        /// </summary>
        public int? TicketId { get; set; }
        public bool IsNullTicket { get; set; }
        public int TicketNumber { get; set; }
        public string TicketFullNumber { get; set; }
        public string ReportingStatus { get; set; }
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string ZatcaInvoiceUID { get; set; }
        public string ZatcaInvoiceHash { get; set; }
        public string ZatcaPIH { get; set; }
        public DateTime ZatcaSubmittedTime { get; set; }
        public string ZatcaSellerName { get; set; }
        public string ZatcaSellerVAT { get; set; }
        public string ZatcaSellerAddress { get; set; }
        public string ZatcaValidationResult { get; set; }
    }
}
