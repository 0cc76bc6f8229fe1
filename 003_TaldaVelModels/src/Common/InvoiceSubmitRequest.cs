/*
 * Pairs a ZATCA setup with one invoice master record for submission; either one may be null.
 */
using TaldaVel.Models.DatabaseModels;
using TaldaVel.Models.OnboardModels;

namespace TaldaVel.Models.Common
{
    public class InvoiceSubmitRequest
    {
        public ZatcaSetup? zatcaSetup { get; set; }
        public EGSInvoiceMas? eGSInvoiceMas { get; set; }
    }
}
