using System;

namespace TaldaVel.Models.Common
{
    /// <summary>
    /// Container class for the enums; it is used through "using static".
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// The numbers are the document type codes sent to the authority, so they must not be
        /// renumbered.
        /// </summary>
        public enum ZatcaInvoiceType : int
        {
            CreditNote = 381, //No mixing invoices and notes, Amounts must be positive, Needs Ref Id, Ref Date
            DebitNote = 383, //No mixing invoices and notes, Amounts must be positive, Needs Ref Id, Ref Date
            PrePayment = 386,
            Invoice = 388
        }

        public enum ZatcaInvoiceTypeCode : int
        {
            GeneralTaxDocument = 1, //Standard Document, No mixing Standard and Simplified Document; Should have for Credit or Debit notes a listing of prior invoices
            SimplifiedTaxDocument = 2,
        }

        /// <summary>
        /// The numbers are the payment means codes sent out, not an ordinal; keep them as they are.
        /// </summary>
        public enum ZatcaPaymentCode : int
        {
            FreeText = 1,
            BankCard = 48,
            InCash = 10,
            Credit = 30,
        }

        /// <summary>
        /// The StringValue letter is the tax category code sent out; the int value is only
        /// internal.
        /// </summary>
        public enum ZatcaTaxType : int
        {
            [StringValue("S")]
            ValueAddedTax = 0,

            [StringValue("Z")]
            ZeroRatedGoods = 1,

            [StringValue("E")]
            ExemptFromValueAddedTax = 2,

            [StringValue("O")]
            NotSubjectToVAT = 3,
        }

        /// <summary>
        /// Stored as 0, 1, 2 in this order; inserting a member would shift saved values.
        /// </summary>
        public enum ZatcaIntegrationMode : int
        {
            developer,      // Run the numbers by the tax auth.  No invoices are sent.
            Simulation,     // Actual calls to auth but against their Sample URLs
            Production,     // Actual calls to auth against their Production URLs
        }

        public enum ZatcaPhase : int
        {
            None = 0,
            Phase1 = 1,
            Phase2 = 2,
        }


        public Enums()
        {
        }
    }

    /// <summary>
    /// Holds the external code for an enum member; read through GetStringValue.
    /// </summary>
    public class StringValueAttribute : Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }
}
