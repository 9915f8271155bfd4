// Stand-in for Unity Analytics (headless): the events sent are recorded in memory, in order, readable by the
// start program and by tests, and each is written as a line to the standard error; nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static partial class Analytics
    {
        /// <summary>An event as sent: its name, its parameters (or none) and the user id set then.</summary>
        public sealed class RecordedEvent
        {
            public string Name { get; internal set; }
            public IDictionary<string, object> Parameters { get; internal set; }
            public string UserId { get; internal set; }
            public DateTime Time { get; internal set; }
        }

        static readonly List<RecordedEvent> events = new List<RecordedEvent>();

        public static string UserId { get; private set; }

        public static IReadOnlyList<RecordedEvent> Events
        {
            get { lock (events) return events.ToArray(); }
        }

        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var copy = eventData == null ? null : new Dictionary<string, object>(eventData);
            lock (events) events.Add(new RecordedEvent { Name = customEventName, Parameters = copy, UserId = UserId, Time = DateTime.UtcNow });
            Console.Error.WriteLine("Analytics.CustomEvent: " + customEventName + (copy == null ? "" : " " + string.Join(", ", copy.Select(p => p.Key + "=" + p.Value))));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            UserId = userId;
            return AnalyticsResult.Ok;
        }
    }
}
