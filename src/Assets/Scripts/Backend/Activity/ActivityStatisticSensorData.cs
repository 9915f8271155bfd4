using System;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// A sensor connected during an activity: what it is (protocol, maker, model, revisions) and what it measured.
    /// Battery is -1 when unknown.
    /// </summary>
    [Serializable]
    public class ActivityStatisticSensorData
    {
        public string Id;
        public string DeviceName;
        public bool IsTrainer;
        public string Protocol;
        public string Manufacturer;
        public string Model;
        public string Serial;
        public string FwRevision;
        public string HwRevision;
        public string SwRevision;
        public string Location;
        public int Battery;
        public int[] Attributes;
    }
}
