/*
 * Bundles an invoice with its hash and uuid as three strings.
 */
namespace TaldaVel.Models.GatewayModels
{
    public class InvoiceReportingRequest
    {
        public string invoiceHash { get; set; }
        public string uuid { get; set; }
        public string invoice { get; set; }
    }
}
