/*
 * A collection of invoice lines that can only count and add.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public interface IInvoiceLineCollection
    {
        int Count { get; }

        #region Methods - Public

        void Add(InvoiceLine obj);

        #endregion Methods - Public
    }
}
