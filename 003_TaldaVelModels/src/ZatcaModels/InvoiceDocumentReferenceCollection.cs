/*
 * Stores InvoiceDocumentReference items; the explicit IInvoiceDocumentReferenceCollection members
 * forward Count and Add to the base Collection without extra checks.
 */
using System.Collections.ObjectModel;

namespace TaldaVel.Models.ZatcaModels
{
    public class InvoiceDocumentReferenceCollection : Collection<InvoiceDocumentReference>, IInvoiceDocumentReferenceCollection
    {
        int IInvoiceDocumentReferenceCollection.Count => base.Count;

        void IInvoiceDocumentReferenceCollection.Add(InvoiceDocumentReference obj)
        {
            base.Add(obj);
        }
    }
}
