/*
 * Runs an async refresh callback while merging overlapping requests. Only one invocation runs the
 * loop. Requests made while it runs clear the called flag, which makes the running loop call the
 * callback once more, however many requests arrived. For example, a request A starts a run and
 * requests B and C arrive during it: B and C return at once, and A runs the callback one more
 * time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils.Threading
{
    public class RefreshCallbackAsync
    {
        public RefreshCallbackAsync(Func<Task> callback)
        {
            this.callback = callback;
        }

        public async Task Invoke()
        {
            // The flag is cleared before trying the semaphore, so a request that finds the loop
            // busy still causes one more pass.
            this.called.Value = false;
            // A zero timeout means "try without waiting"; a busy loop makes this call return
            // immediately.
            if (!await this.semaphore.WaitAsync(0))
                return;

            try
            {
                // GetAndSet returns the previous value. The loop repeats only while some request
                // cleared the flag since the last pass.
                while (!this.called.GetAndSet(true))
                    await callback();
            }
            finally
            {
                // Released even if the callback throws; the exception reaches only the caller that
                // was running the loop.
                this.semaphore.Release();
            }
        }

        public static implicit operator Func<Task>(RefreshCallbackAsync c)
        {
            return c.Invoke;
        }

        private readonly Func<Task> callback;
        private AtomicBool called;
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);
    }
}
