/*
 * Counts menu-item selections, one counter per item, and reports them as a "MenuScreen" event;
 * despite the Count suffix, each method adds one to its own key per call.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics
{
    public class MenuScreenAnalytics : ScreenAnalytics
    {   
        public void SensorsCount()
        {
            ClickCounter("SensorsCount");
        }
        
        public void InRideSettngsCount()
        {
            // The key string is sent as written; renaming the method leaves the key unchanged,
            // while editing the string changes the key that reaches the event.
            ClickCounter("InRideSettngsCount");
        }
        
        public void VideoCount()
        {
            ClickCounter("VideoCount");
        }

        public void LastActivitesCount()
        {
            ClickCounter("LastActivitesCount");
        }
        
        public void AboutCount()
        {
            ClickCounter("AboutCount");
        }

        public void LogoutCount()
        {
            ClickCounter("LogoutCount");
        }
        
        public void ExitCount()
        {
            ClickCounter("ExitCount");
        }

        protected override Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }

        protected override string GetScreenName()
        {
            return "MenuScreen";
        }
    }
}
