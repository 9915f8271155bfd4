/*
 * Serializable record of one ride as stored on the device: identity fields, what was ridden,
 * totals, laps, splits, pauses, per-attribute time series and statistics, plus the state of its
 * upload.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityData : BaseData
    {
        public int LocalId; // unique key on device
        /// <summary>
        /// Null until an upload succeeds in getting an import id; ActivityManager uses its state to
        /// decide whether to queue, poll or delete the record.
        /// </summary>
        public ActivityImportData Import;
        
        public int UserId;
        public string Name;
        public ActivityType ActivityType;
        public ActivityTrainingType TrainingType;
        public string DeviceName;
        public bool CurrentFormula;
        public int RouteId;
        public int OnlineRaceId;
        public bool Race;
        public DateTime StartTimeUtc;
        public double TotalTime;
        public double Distance;
        public double Climb;
        public List<ActivityLapData> Laps;
        public List<ActivitySplitData> Splits;
        public List<ActivityPauseData> Pauses;
        public Dictionary<SydenorAttribute, List<double>> Timeseries;
        public ActivityStatisticData Statistic;
    }
}
