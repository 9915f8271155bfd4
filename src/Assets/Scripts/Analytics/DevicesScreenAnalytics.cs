/*
 * Counts presses of the four device-source buttons, one counter key per button, and reports them
 * with the base time field as a "DevicesScreen" event.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics
{
    public class DevicesScreenAnalytics : ScreenAnalytics
    {
        public void PowerSourceClick()
        {
            ClickCounter("PowerSourceClick");
        }
        
        public void CadenceSourceClick()
        {
            ClickCounter("CadenceSourceClick");
        }
        
        public void HeartRateSourceClick()
        {
            ClickCounter("HeartRateSourceClick");
        }
        
        public void ControllableSourceClick()
        {
            ClickCounter("ControllableSourceClick");
        }

        protected override Dictionary<string, object> GetParameters()
        {
            // Returns the live record dictionary, so Send adds its time entry to it and then
            // clears it.
            return recordItems;
        }

        protected override string GetScreenName()
        {
            return "DevicesScreen";
        }
    }
}
