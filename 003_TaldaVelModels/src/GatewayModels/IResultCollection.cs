/*
 * Minimal collection contract that exposes a count and an Add for Result items.
 */
using System.Runtime.InteropServices;

namespace TaldaVel.Models.GatewayModels
{
    /// <summary>
    /// The fixed GUID gives this interface a stable COM identity across builds.
    /// </summary>
    [Guid("C17FC793-99BC-4BF6-9854-5E604141F396")]
    public interface IResultCollection
    {
        int Count { get; }

        #region Methods - Public

        void Add(ZatcaModels.Result obj);

        #endregion Methods - Public
    }
}
