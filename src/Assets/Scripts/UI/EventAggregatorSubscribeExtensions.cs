namespace Caliburn.Micro
{
    /// <summary>The project's subscription helper, in Caliburn's namespace that its callers import.</summary>
    public static class EventAggregatorSubscribeExtensions
    {
        /// <summary>Subscribes <paramref name="subscriber"/> on the UI thread, without waiting: the subscription is
        /// queued there (Execute.BeginOnUIThread), so it also works from a constructor run on another thread.</summary>
        public static void SubscribeBeginOnUIThread(this IEventAggregator eventAggregator, object subscriber)
        {
            Execute.BeginOnUIThread(() => eventAggregator.Subscribe(subscriber));
        }
    }
}
