using System;
using static TaldaVel.Models.Common.Enums;

namespace TaldaVel.Models.DatabaseModels
{
    /// <summary>
    /// The gateway's answer to one reported invoice; it travels as JSON and is stored with the
    /// invoice.
    /// </summary>
    public class EGSInvoiceZatcaResponse
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string? ReportingStatus { get; set; }
        public string? ErrorMessage { get; set; }
        public string? WarningMessage { get; set; }
        public string? ZatcaInvoiceUID { get; set; }
        public string? ZatcaInvoiceHash { get; set; }
        public string? ZatcaPIH { get; set; }
        public DateTime ZatcaSubmittedTime { get; set; }
        public string? ZatcaSellerName { get; set; }
        public string? ZatcaSellerVAT { get; set; }
        public string? ZatcaSellerAddress { get; set; }
        public string? ZatcaValidationResult { get; set; }
        public ZatcaInvoiceTypeCode ZatcaInvoiceType { get; set; }
        /// <summary>
        /// The signed XML and the names of the file it is saved to on the client's side.
        /// </summary>
        public string? ClearedXMLFileName { get; set; }
        public string? ClearedXMLFileNameShortPath { get; set; }
        public string? ClearedXMLFileNameFullPath { get; set; }
        public string? SingedXML { get; set; }
    }
}
