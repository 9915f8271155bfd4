using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Utils.Threading;
using System;
using Sydenor.Backend.User;
using System.Threading;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Refreshing
{
    // Refresh server data every period defined as static field.
    // Refreshables that are still refreshing when a timer tick occurs are not queued again.
    public class RefreshManager : IDisposable
    {
        // Logger for this class
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        // Refresh period
        private static TimeSpan Period = TimeSpan.FromSeconds(2);

        // Enabled or disabled the refreshing
        private bool enabled;

        // Timer for refreshing
        private Timer timer;

        // Refreshables
        private Refreshables refreshables = new Refreshables();

        // Used to allow only one timer tick at the time, to avoid queuing refreshes
        private readonly ManualResetEventSlim mre = new ManualResetEventSlim(true);

        public RefreshManager()
        {
            // Turn off the timer; will be turned on when needed
            this.timer = new Timer(new TimerCallbackMonitor(this.TimerTick));
        }

        // Enable or disable the periodic refreshing
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                // Skipping an unchanged value avoids calling Change again, which would reset the
                // schedule and trigger an extra immediate refresh.
                if (this.enabled == value)
                {
                    // Already in desired state
                    return;
                }

                this.enabled = value;

                if (value)
                {
                    // Enable the refresh
                    this.timer.Change(TimeSpan.Zero, Period);
                }
                else
                {
                    // Disable the refresh
                    this.timer.Change(-1, -1);
                }
            }
        }

        // Register a refreshable to be called when refresh occurs
        public void Register(IRefreshable obj)
        {
            this.refreshables.Register(obj);
        }

        // Timer callback
        private void TimerTick(object state)
        {
            // Wait(0) only tests the event without blocking the timer thread; the event stays
            // unset while a run is in progress.
            if (!this.mre.Wait(0))
            {
                // Timer can occur while previous refresh is still ongoing, don't queue it in that case
                return;
            }

            // Reset happens before handing off, because the run itself executes later on the UI
            // thread.
            this.mre.Reset();
            Execute.BeginOnUIThread(async () =>
            {
                try
                {
                    // The Set in finally ensures a throwing run cannot leave later ticks blocked
                    // forever.
                    await this.refreshables.Run();
                }
                finally
                {
                    // Allow new timer tick
                    this.mre.Set();
                }
            });
        }

        // Dispose the timer
        public void Dispose()
        {
            this.timer.Dispose();
            this.mre.Dispose();
        }
    }
}
