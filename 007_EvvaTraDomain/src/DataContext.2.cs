using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvvaTra.Domain
{
    public partial class DataContext
    {
        /// <summary>
        /// Queries started by RunQueryAsync run one at a time on this context.
        /// </summary>
        private readonly object backgroundQueryLock = new object();
        /// <summary>
        /// Number of the latest RunQueryAsync call per tag.
        /// </summary>
        private readonly Dictionary<string, int> backgroundQueryGenerations = new Dictionary<string, int>();

        /// <summary>
        /// Runs query on a worker thread, then hands its result to onResult, or its exception to
        /// onError, on the caller's synchronization context (the UI thread of a window). Queries
        /// of this context run one after another; when a newer call with the same tag has been
        /// made meanwhile, the older result is dropped and no callback runs for it. The context
        /// itself is not thread-safe: the caller must not use it elsewhere while a query runs.
        /// </summary>
        public void RunQueryAsync<T>(Func<T> query, Action<T> onResult, Action<Exception> onError, string tag)
        {
            string key = tag ?? "";
            int generation;
            lock (backgroundQueryGenerations)
            {
                backgroundQueryGenerations.TryGetValue(key, out generation);
                backgroundQueryGenerations[key] = ++generation;
            }
            SynchronizationContext caller = SynchronizationContext.Current;

            Task.Run(() =>
            {
                T result = default(T);
                Exception error = null;
                try
                {
                    lock (backgroundQueryLock) result = query();
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                SendOrPostCallback deliver = _ =>
                {
                    lock (backgroundQueryGenerations)
                    {
                        if (backgroundQueryGenerations[key] != generation) return;
                    }
                    if (error == null) { if (onResult != null) onResult(result); }
                    else if (onError != null) onError(error);
                };
                if (caller != null) caller.Post(deliver, null);
                else deliver(null);
            });
        }
    }
}
