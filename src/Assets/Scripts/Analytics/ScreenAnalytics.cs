/*
 * Base class for per-screen analytics: subclasses write into recordItems through counter, append
 * and overwrite helpers, and Send turns the dictionary into one Unity Analytics custom event named
 * by GetScreenName, then empties it.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;
using UnityEngine.Analytics;

namespace Sydenor.Backend.Analytics
{
    public abstract class ScreenAnalytics
    {
        /// <summary>
        /// Set once in the constructor and never reset, so each Send reports the time since the
        /// object was created, not since the last Send.
        /// </summary>
        private readonly TimeSpan createTime;
        protected readonly Dictionary<string, object> recordItems = new Dictionary<string, object>();

        public ScreenAnalytics()
        {
            createTime = Clock.Now;
        }

        public virtual void Send()
        {
            var parameters = GetParameters();
            // Casting TotalSeconds to int truncates, so 59.9 seconds is sent as 59; the key lands
            // in whatever dictionary GetParameters returned, which in every subclass shown is
            // recordItems itself.
            parameters.Add("time", (int) (Clock.Now - createTime).TotalSeconds);
            UnityEngine.Analytics.Analytics.CustomEvent(GetScreenName(), parameters);
            recordItems.Clear();
        }

        protected void ClickCounter(string key)
        {
            if (!recordItems.ContainsKey(key))
            {
                recordItems.Add(key, 0);
            }

            // A key starts at 0 and rises by one per call, so three clicks send 3.
            recordItems[key] = (int) recordItems[key] + 1;
        }

        protected void AddToString(string key, string data)
        {
            if (!recordItems.ContainsKey(key))
            {
                recordItems.Add(key, data);
            }
            else
            {
                // Values are joined with single spaces, so "a" then "b" gives "a b"; an append
                // that would pass 50 characters is dropped and the earlier text stays.
                var newString = recordItems[key] + " " + data;
                
                // check length limit to not miss the whole event. It better than cutting a string
                if (newString.Length <= 50)
                    recordItems[key] = newString;
            }
        }

        protected void AddOrOverwrite(string key, object data)
        {
            if (!recordItems.ContainsKey(key))
            {
                recordItems.Add(key, data);
            }
            else
            {
                recordItems[key] = data;
            }
        }

        protected abstract string GetScreenName();
        protected abstract Dictionary<string, object> GetParameters();
    }
}
