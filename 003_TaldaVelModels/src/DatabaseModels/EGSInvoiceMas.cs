using System;
using System.Collections.Generic;
using static TaldaVel.Models.Common.Enums;

namespace TaldaVel.Models.DatabaseModels
{
    /// <summary>
    /// Invoice header as sent from the client; the lists below are filled when reading and are not
    /// used when adding.
    /// </summary>
    public class EGSInvoiceMas
    {
        public Guid UID { get; set; }
        public Guid DeviceUID { get; set; }
        public string? ComputerUniqueId { get; set; }
        public string? SellerTaxId { get; set; }
        public int TrId { get; set; }
        public int ClientId { get; set; }
        public int VchNo { get; set; }
        public string? FullVchNo { get; set; }
        public string? RefNo { get; set; }
        public DateTime? VchDateTime { get; set; }
        /// <summary>
        /// InvoiceType picks invoice, note or prepayment, while InvoiceTypeCode picks standard or
        /// simplified; the two are independent.
        /// </summary>
        public ZatcaInvoiceType InvoiceType { get; set; }
        public ZatcaInvoiceTypeCode InvoiceTypeCode { get; set; }
        public bool IsExport { get; set; }
        public bool IsSummary { get; set; }
        public bool IsThirdParty { get; set; }
        public bool IsNominalSupply { get; set; }
        public bool HasMultiplePayments { get; set; }
        public ZatcaPaymentCode PaymentCode { get; set; }
        public string? PaymentNote { get; set; }
        public string? CurCode { get; set; }
        public string? TaxCurCode { get; set; }
        /// <summary>
        /// Nullable; absent when the invoice and tax currencies are the same.
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        public string? DeliveryDate { get; set; } //Delivery or appointment date in yyyy-MM-dd
        public string? Actual_DeliveryDate { get; set; } //Actual delivery date – will be applicable only at the second leg/phase
        public string? Ref_VchNo { get; set; } //In the case of debit and credit note, you need to refer to the original invoice 
        public DateTime? Ref_VchDateTime { get; set; } //In the case of debit and credit note, you need to refer to the original invoice 
        public string? CustomerId { get; set; }
        public string? CustomerSchemaID { get; set; } //Scheme Id, 1 for Unified Number List, 2 for CRN, 3 for MOM, 4 for MLSD, 5 for SAGIA, 6 for GCCID, 7 for PAASPORT, 8 for OTHER 
        public string? CustomerStreeName { get; set; }
        public string? CustomerBuilding_Num { get; set; } //Building_Number is mandatory if customer is not cash customer. No dummy values like 0000.
        public string? CustomerPlotNum { get; set; } // Plot_Identification is mandatory if customer is not cash customer. No dummy values like 0000.
        public string? CustomerCity { get; set; } // Only enter if this information is clear and reliable. City_Name is mandatory if customer is not cash customer. No dummy values like XXXX.
        public string? CustomerPostalZone { get; set; }
        public string? CustomerSubDivision { get; set; }
        public string? CustomerCountry { get; set; } //2 Char, ISO 3166-1 alpha-2  e.g. SA
        public string? CustomerRegistrationName { get; set; }
        public string? CustomerTaxID { get; set; } //15 chars and starts and ends with 3

        /// <summary>
        /// Hash, UUID and PIH are filled once the invoice has been processed, and are empty on an
        /// incoming request.
        /// </summary>
        public string? InvoiceHash { get; set; }
        public string? UUID { get; set; }
        public string? PIH { get; set; }
        /// <summary>
        /// Records which mode the invoice went through, so simulation and production results can be
        /// told apart later.
        /// </summary>
        public ZatcaIntegrationMode ZatcaIntegrationMode { get; set; }

        public DateTime CreatedAt { get; set; }


        //List based information

        //At the server level, retrieved information, but not used upon an add
        public List<EGSInvoiceDtl>? invoiceDtls { get; set; }
        public List<EGSInvoicePayment>? invoicePayments { get; set; }
        public List<EGSInvoiceZatcaResponse>? InvoiceZatcaResponses { get; set; }

        //Some fields need to be referenced by the middleware only and hence not used in the transfer of informaiont
        public decimal TotalPrePaidAmount { get; set; } //If the payment code is Pre-payment, enter the total amount of prepayment here
        public List<EGSInvoicePrePmtDtl>? PrePmtDetails1 { get; set; } //If payment code is Pre-payment, enter the pre-payment invoice here - This is only for passing historical invoices
        /// <summary>
        /// States how VchDateTime should be read; Local unless the sender says otherwise, since a
        /// DateTime from JSON may carry no kind.
        /// </summary>
        public DateTimeKind SourceUtc { get; set; } = System.DateTimeKind.Local;
    }
}
