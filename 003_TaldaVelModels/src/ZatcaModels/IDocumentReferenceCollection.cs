/*
 * Minimal collection contract that exposes a count and an Add for DocumentReference items.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public interface IDocumentReferenceCollection
    {
        int Count { get; }

        #region Methods - Public

        void Add(DocumentReference obj);

        #endregion Methods - Public
    }
}
