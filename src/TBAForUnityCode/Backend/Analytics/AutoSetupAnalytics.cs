/*
 * Records the outcome of an automatic setup screen as analytics values. Each event method stores
 * one value under a fixed key through AddOrOverwrite: an AutoStartType result, a found flag for
 * power, cadence, heart rate and resistance, or a source count. The ScreenAnalytics overrides then
 * report those stored records under the screen name "AutoSetupScreen".
 */
using UnityEngine;
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics
{
    public class AutoSetupAnalytics : ScreenAnalytics
    {
        #region Events

        public void AutoStart(AutoStartType autoStart)
        {
            // The enum value is stored as a boxed object, not as text or a number; turning it into
            // text is left to whatever reads the records.
            AddOrOverwrite("AutoStart", autoStart);
        }

        public void Power(bool found)
        {
            AddOrOverwrite("Power", found);
        }

        public void Cadence(bool found)
        {
            AddOrOverwrite("Cadence", found);
        }

        public void HeartRate(bool found)
        {
            AddOrOverwrite("HeartRate", found);
        }

        public void Resistance(bool found)
        {
            AddOrOverwrite("Resistance", found);
        }

        public void SourcesCount(int count)
        {
            AddOrOverwrite("SourcesCount", count);
        }

        #endregion

        #region ScreenAnalytics implementation

        /// <summary>
        /// Returns the recordItems collection itself, so the base class sees everything the event
        /// methods have stored up to that moment.
        /// </summary>
        protected override Dictionary<string, object> GetParameters() => recordItems;
        protected override string GetScreenName() => "AutoSetupScreen";

        #endregion
        
        public enum AutoStartType
        {
            Success,
            None,
            Fail
        };
    }
}
