/*
 * A collection of allowances and charges that can only count and add.
 */
namespace TaldaVel.Models.ZatcaModels
{
    public interface IAllowanceChargeCollection
    {
        int Count { get; }

        #region Methods - Public

        void Add(AllowanceCharge obj);

        #endregion Methods - Public
    }
}
