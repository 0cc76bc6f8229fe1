/*
 * Stores PaymentMeans items; the explicit IPaymentMeansCollection members forward Count and Add to
 * the base Collection.
 */
using System.Collections.ObjectModel;

namespace TaldaVel.Models.ZatcaModels
{
    public class PaymentMeansCollection : Collection<PaymentMeans>, IPaymentMeansCollection
    {
        int IPaymentMeansCollection.Count => base.Count;

        void IPaymentMeansCollection.Add(PaymentMeans obj)
        {
            base.Add(obj);
        }
    }
}
