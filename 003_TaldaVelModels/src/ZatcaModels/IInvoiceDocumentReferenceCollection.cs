/*
 * Minimal collection contract that exposes a count and an Add for InvoiceDocumentReference items.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public interface IInvoiceDocumentReferenceCollection
    {
        int Count { get; }

        #region Methods - Public

        void Add(InvoiceDocumentReference obj);

        #endregion Methods - Public
    }
}
