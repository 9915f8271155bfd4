/*
 * Wraps a TimerCallback so that overlapping timer ticks are skipped rather than run at the same
 * time. The UI variant dispatches the callback through Caliburn.Micro's Execute.OnUIThread.
 */
using System;
using System.Threading;

using Caliburn.Micro;

namespace Sydenor.Backend.Utils.Threading
{

    public class TimerCallbackMonitor
    {
        protected TimerCallback Callback { get; }

        public TimerCallbackMonitor(TimerCallback callback)
        {
            Callback = callback ?? throw new ArgumentException("Callback can not be null", nameof(callback));
        }

        public void Invoke(object state)
        {
            // TryEnter does not wait: a tick that arrives while the previous one still runs is
            // dropped. Other code that locks this instance also causes ticks to be dropped.
            if (!Monitor.TryEnter(this))
            {
                return;
            }

            try
            {
                InvokeCallbackInternal(state);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        protected virtual void InvokeCallbackInternal(object state)
        {
            Callback(state);
        }

        /// <summary>
        /// The implicit conversion lets an instance be passed straight to a Timer constructor.
        /// </summary>
        public static implicit operator TimerCallback(TimerCallbackMonitor m)
        {
            return m.Invoke;
        }
    }

    public class UITimerCallbackMonitor : TimerCallbackMonitor
    {
        public UITimerCallbackMonitor(TimerCallback callback) : base(callback)
        { }

        protected override void InvokeCallbackInternal(object state)
        {
            // The callback runs through Execute.OnUIThread.
            Execute.OnUIThread(() => Callback(state));
        }
    }
}
