/*
 * Minimal collection contract that exposes a count and an Add for PaymentMeans items.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public interface IPaymentMeansCollection
    {
        int Count { get; }

        #region Methods - Public

        void Add(PaymentMeans obj);

        #endregion Methods - Public
    }
}
