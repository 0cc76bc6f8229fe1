/*
 * Records one invoice payment: its payment code, amount and optional instruction note, with the
 * TrId field that the invoice master and detail records also carry.
 */
using System;
using static TaldaVel.Models.Common.Enums;

namespace TaldaVel.Models.DatabaseModels
{
    public class EGSInvoicePayment
    {
        public Guid UID { get; set; }
        public int TrId { get; set; }
        public ZatcaPaymentCode PaymentCode { get; set; }
        public decimal Amount { get; set; }
        public string? InstructionNote { get; set; }
    }
}
