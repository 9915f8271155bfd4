/*
 * Records training-screen use as one "TrainingScreen" event. Clicks on view change, pin distance,
 * auto pause and laps are counted, and the other options store their last reported value.
 * Pin-distance clicks pass through a two-second filter kept in pinChangeTime, which lives outside
 * the base dictionary and so is not reset by Send.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics
{
    public class TrainingScreenAnalytics : ScreenAnalytics
    {
        /// <summary>
        /// DateTime.MinValue makes the first call always pass the two-second check.
        /// </summary>
        private DateTime pinChangeTime = DateTime.MinValue;
        
        public enum VideoUseType
        {
            stream,
            download,
            none
        }

        public void ViewChangeClick()
        {
            ClickCounter("ViewChangeClick");
        }
        
        public void PinDistanceChange()
        {
            //It is a strange quirk that we get 2 events on one click, this checks the time difference between
            //the two events to make sure we dont count 2 events when 2 different clicks actually happend
            if ((DateTime.UtcNow - pinChangeTime).TotalSeconds < 2)
            {
                return;
            }
            // The time is stamped only for calls that are counted. Clicks at 0 s, 1.5 s and 2.5 s
            // count twice, because the 2.5 s click is measured against 0 s.
            pinChangeTime = DateTime.UtcNow;
            ClickCounter("PinDistanceChange");
        }
        
        public void VirtualPartners(int count)
        {
            AddOrOverwrite("VirtualPartners", count);
        }
        
        public void AutoPause()
        {
            ClickCounter("AutoPause");
        }
        
        public void AutoStop(bool stop)
        {
            AddOrOverwrite("AutoStop", stop);
        }

        public void Video(VideoUseType vtype)
        {
            AddOrOverwrite("Video", vtype);
        }
        
        public void WarmUp(bool warmpUp)
        {
            AddOrOverwrite("WarmUp", warmpUp);
        }
        
        public void CoolDown(bool coolDown)
        {
            AddOrOverwrite("CoolDown", coolDown);
        }
        
        public void Race(bool race)
        {
            AddOrOverwrite("Race", race);
        }
        
        public void AR(bool ar)
        {
            AddOrOverwrite("AR", ar);
        }

        public void Lap()
        {
            ClickCounter("Lap");
        }

        protected override Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }

        protected override string GetScreenName()
        {
            return "TrainingScreen";
        }
    }
}
