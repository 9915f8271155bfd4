/*
 * Keeps the last value chosen for each setting and reports them as one "SettingsScreen" event.
 * Every setter overwrites its key, so a setting changed several times before Send reports only the
 * final choice.
 */
using System.Collections.Generic;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Analytics
{
    public class SettingsScreenAnalytics : ScreenAnalytics
    {
        protected override Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }
        
        public void UpdatePowerUnit(PowerUnit powerUnit)
        {
            AddOrOverwrite("PowerUnit", powerUnit);
        }

        public void UpdateAutoPause(bool enabled)
        {
            AddOrOverwrite("AutoPause", enabled);
        }
        
        public void UpdateRiderCameraDistance(RiderCameraDistance distance)
        {
            AddOrOverwrite("RiderCameraDistance", distance);
        }
        
        public void UpdateVideoQuality(int index)
        {
            // Stores the raw index passed in; what each index means is decided by the caller.
            AddOrOverwrite("VideoQuality", index);
        }
        
        public void UpdateGraphicsQuality(int quality)
        {
            AddOrOverwrite("GraphicsQuality", quality);
        }
        
        public void UpdateUIScale(int index)
        {
            AddOrOverwrite("UIScale", index);
        }

        public void UpdateRealityLevel(int level)
        {
            AddOrOverwrite("RealityLevel", level);
        }

        protected override string GetScreenName()
        {
            return "SettingsScreen";
        }
        
        public void UpdateSounds(bool enabled)
        {
            AddOrOverwrite("SoundsEnabled", enabled);
        }
    }
}
