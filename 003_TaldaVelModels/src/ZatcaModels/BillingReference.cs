/*
 * Refers to other invoice documents; each instance starts with its own empty reference collection.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public class BillingReference
    {
        public InvoiceDocumentReferenceCollection invoiceDocumentReferences = new InvoiceDocumentReferenceCollection();
    }
}
