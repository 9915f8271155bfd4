using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// How an activity was recorded: the addresses of the devices that were the sources of its values and the
    /// sensors connected then, sent with the activity.
    /// </summary>
    [Serializable]
    public class ActivityStatisticData
    {
        public bool IsAR;
        public bool IsSpeedToPower;
        public string[] PowerSource;
        public string ResistanceSource;
        public string[] HeartRateSource;
        public string[] CadenceSource;
        public List<ActivityStatisticSensorData> Sensors;
    }
}
