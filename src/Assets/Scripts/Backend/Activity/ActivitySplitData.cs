using System;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// A split of a raced route: its distance on the route (m) and the training time (s) at which the rider passed it.
    /// </summary>
    [Serializable]
    public class ActivitySplitData
    {
        public double Distance;
        public double Time;

        public ActivitySplitData(double distance, double time)
        {
            Distance = distance;
            Time = time;
        }

        public ActivitySplitData()
        {
        }
    }
}
