using System;
using System.Diagnostics;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// The application's monotonic clock: time elapsed since the process first asked for it, unaffected by
    /// changes of the wall clock. Timestamps taken from Now are compared with SecondsSince.
    /// </summary>
    public static class Clock
    {
        private static readonly Stopwatch stopwatch = Stopwatch.StartNew();

        /// <summary>The same clock as an IClock, for code that takes one (and tests that pass their own).</summary>
        public static readonly IClock ClockInstance = new StopwatchClock();

        public static TimeSpan Now => stopwatch.Elapsed;

        public static double SecondsSince(TimeSpan timestamp)
        {
            return (Now - timestamp).TotalSeconds;
        }

        private sealed class StopwatchClock : IClock
        {
            public TimeSpan Now => Clock.Now;
        }
    }
}
