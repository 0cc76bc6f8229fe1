/*
 * Stores DocumentReference items; the explicit IDocumentReferenceCollection members forward Count
 * and Add to the base Collection.
 */
using System.Collections.ObjectModel;

namespace TaldaVel.Models.ZatcaModels
{
    public class DocumentReferenceCollection : Collection<DocumentReference>, IDocumentReferenceCollection
    {
        int IDocumentReferenceCollection.Count => base.Count;

        void IDocumentReferenceCollection.Add(DocumentReference obj)
        {
            base.Add(obj);
        }
    }
}
