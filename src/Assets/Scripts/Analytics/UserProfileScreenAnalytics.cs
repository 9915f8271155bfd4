/*
 * Counts edits of each profile field and keeps the last chosen skin colour, dress colour and
 * jersey, sending them as one "UserProfileScreen" event; colours are stored as the Unity Color
 * value itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.Backend.Analytics
{
    public class UserProfileScreenAnalytics : ScreenAnalytics
    {
        protected override Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }

        protected override string GetScreenName()
        {
            return "UserProfileScreen";
        }

        public void BikeWeightEdits()
        {
            ClickCounter("BikeWeightEdits");
        }

        public void WeightEdits()
        {
            ClickCounter("WeightEdits");
        }

        public void HeightEdits()
        {
            ClickCounter("HeightEdits");
        }

        public void FtpEdits()
        {
            ClickCounter("FtpEdits");
        }
        
        public void GenderEdits()
        {
            ClickCounter("GenderEdits");
        }

        public void SkinColorEdits()
        {
            ClickCounter("SkinColorEdits");
        }

        public void SkinColor(Color data)
        {
            // The colour overwrites its key while SkinColorEdits counts separately, so the event
            // holds both how often the colour was edited and the final choice.
            AddOrOverwrite("SkinColor", data);
        }

        public void DressColorEdits()
        {
            ClickCounter("DressColorEdits");
        }

        public void DressColor(Color data)
        {
            AddOrOverwrite("DressColor", data);
        }

        public void JerseyEdits()
        {
            ClickCounter("JerseyEdits");
        }

        public void Jersey(string data)
        {
            // Only the last jersey string before Send is kept.
            AddOrOverwrite("Jersey", data);
        }
    }
}
