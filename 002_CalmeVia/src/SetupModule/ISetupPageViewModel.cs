/*
 * Setup page view models expose EnsureLoaded for loading and are disposable.
 */
using System;

namespace CalmeVia.SetupModule
{
    public interface ISetupPageViewModel : IDisposable
    {
        void EnsureLoaded();
    }

}
