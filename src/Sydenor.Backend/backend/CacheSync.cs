/*
 * Caches per-key values with a freshness interval. fromCache reads the stored value and
 * fromApiAsync fetches a new one. A key is fresh for interval after SetFresh, or after a fetch
 * that succeeds with a non-null result. One lock guards the timestamps and the table of in-flight
 * fetches, so concurrent requests for a key share one running task. CacheSyncOne wraps it for a
 * single value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils
{
    public class CacheSync<TKey, TResult>
	{
        public CacheSync(
            Func<TKey, TResult> fromCache,
            Func<TKey, Task<TResult>> fromApiAsync,
            TimeSpan interval)
        {
            this.fromCache = fromCache;
            this.fromApiAsync = fromApiAsync;
            this.interval = interval;
        }

        /// <summary>
        /// Returns the cached value at once, even if it has expired. An expired key just triggers a
        /// background refresh whose result is not awaited.
        /// </summary>
        public TResult Get (TKey key)
        {
            if (IsExpired(key))
            {
                RunTask(key);
            }
            return fromCache(key);
        }

        public async Task<TResult> GetFreshAsync(TKey key)
        {
            if (IsExpired(key))
            {
                // When expired, it waits for the fetch and returns the API result directly, not a
                // re-read of the cache.
                return await RunTask(key);
            }
            return fromCache(key);
        }

        public void SetFresh(TKey key)
        {
            lock (sync)
            {
                timeStamps[key] = Now;
            }
        }

        /// <summary>
        /// Dropping the stamp makes the key read as never fetched, so the next Get or GetFreshAsync
        /// refreshes it.
        /// </summary>
        public void SetExpired(TKey key)
        {
            lock (sync)
            {
                timeStamps.Remove(key);
            }
        }

        public bool IsExpired(TKey key)
        {
            lock (sync)
            {
                // Never-stamped keys fall back to DateTime.MinValue, so they always count as
                // expired.
                var timeStamp = timeStamps.GetValueOrDefault(key, Invalid);
                // Strictly greater: with a 5-minute interval, a key stamped at 12:00:00 stays
                // fresh through 12:05:00.
                return Now - timeStamp > interval;
            }
        }

        private Task<TResult> RunTask(TKey key)
        {
            Task<TResult> task;
            lock (sync)
            {
                // A fetch already running for this key is reused instead of starting a second one.
                task = runningTasks.GetValueOrDefault(key, null);
                if (task != null)
                {
                    return task;
                }
            }
            // An exception thrown synchronously by fromApiAsync propagates out of RunTask and so
            // out of Get.
            task = fromApiAsync(key);
            lock (sync)
            {
                runningTasks[key] = task;
            }
#pragma warning disable 4014
            // The continuation runs once the task ends in any state; it clears the in-flight entry
            // and, on success, stamps the key.
            task.ContinueWith(t => TaskFinished(key, t));
#pragma warning restore 4014
            return task;
        }


        private void TaskFinished(TKey key, Task<TResult> task)
        {
            lock (sync)
            {
                runningTasks.Remove(key);
                if (!TaskHasError(task))
                {
                    // SetFresh takes the same lock again; Monitor locks are re-entrant, so this
                    // nesting is allowed.
                    SetFresh(key);
                }
            }
        }

        private static bool TaskHasError(Task<TResult> task)
        {
            // Result is read only after the first two checks fail, so a faulted or cancelled task
            // is never asked for its Result. A null result counts as a failure and leaves the key
            // expired.
            return task.IsCanceled || task.IsFaulted || task.Result == null;
        }

        private static readonly DateTime Invalid = DateTime.MinValue;
        /// <summary>
        /// UTC keeps the stamps unaffected by time-zone or daylight-saving changes.
        /// </summary>
        private static DateTime Now => DateTime.UtcNow;

        private readonly Func<TKey, Task<TResult>> fromApiAsync;
        private readonly Func<TKey, TResult> fromCache;
        private readonly TimeSpan interval;

        private readonly object sync = new object();
        private readonly Dictionary<TKey, DateTime> timeStamps = new Dictionary<TKey, DateTime>();
        private readonly Dictionary<TKey, Task<TResult>> runningTasks = new Dictionary<TKey, Task<TResult>>();
    }

    public class CacheSyncOne<TResult>
    {
        /// <summary>
        /// Every call uses this one constant key, so the inner cache holds a single entry and the
        /// key-taking delegates ignore it.
        /// </summary>
        const bool Key = true;

        public CacheSyncOne (
            Func<TResult> fromCache,
            Func<Task<TResult>> fromApiAsync,
            TimeSpan interval)
        {
            cacheSync = new CacheSync<bool, TResult>(
                k => fromCache(),
                k => fromApiAsync(), interval);
        }

        public TResult Get ()
        {
            return cacheSync.Get(Key);
        }

        public Task<TResult> GetFreshAsync ()
        {
            return cacheSync.GetFreshAsync(Key);
        }

        public void SetFresh ()
        {
            cacheSync.SetFresh(Key);
        }

        public void SetExpired ()
        {
            cacheSync.SetExpired(Key);
        }

        public bool IsExpired()
        {
            return cacheSync.IsExpired(Key);
        }

        readonly CacheSync<bool, TResult> cacheSync;
    }
} // namespace Sydenor.Backend.Utils
