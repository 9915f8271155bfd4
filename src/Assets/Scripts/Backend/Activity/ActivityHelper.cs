/*
 * Sorts samples into the rider's zones. GetZone maps one value to a zone index, and GetTimeInZones
 * counts samples per zone. The percent variants turn those counts into shares of 100.
 */
using System.Collections.Generic;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Activity
{
    public static class ActivityHelper
    {
        public static List<double> GetTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var values = new double[zones.Count];
            // Each non-NaN sample adds 1, so the results are sample counts. zones must be
            // non-empty whenever any sample is not NaN, because GetZone then returns -1.
            for (var i = 0; i < samples.Count; i++)
            {
                var sample = samples[i];
                if (double.IsNaN(sample))
                {
                    continue;
                }

                var zone = GetZone(zones, sample);
                values[zone]++;
            }

            return new List<double>(values);
        }

        public static List<double> GetPercentTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var timeInZones = GetTimeInZones(zones, samples);
            double allTime = 0;
            foreach (var i in timeInZones)
            {
                allTime += i;
            }
            for (var i = 0; i < timeInZones.Count; i++)
            {
                // With no usable samples, allTime is 0 and every share becomes NaN.
                timeInZones[i] = 100 * (timeInZones[i] / allTime);
            }

            return timeInZones;
        }

        public static List<int> GetIntegerPercentTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var timeInZones = GetPercentTimeInZones(zones, samples);
            double reminder = 0;
            var res = new int[timeInZones.Count];
            // Runs from the last zone down, carrying each rounding remainder into the next zone.
            // Shares of 33.33, 33.33 and 33.34 become 33, 34 and 33, which still sum to 100.
            for (var i = timeInZones.Count - 1; i >= 0; i--)
            {
                var originalValue = timeInZones[i];
                var value = (int) System.Math.Round(originalValue + reminder);
                reminder = originalValue + reminder - value;
                res[i] = value;
            }

            return new List<int>(res);
        }

        public static int GetZone(List<UserZoneData> zones, double value)
        {
            for (var i = 0; i < zones.Count; i++)
            {
                // A zone holds values below its Value. With limits 100, 150 and 200, a value of
                // 100 is zone 1, and 250 falls into the last zone, 2.
                if (value < zones[i].Value)
                {
                    return i;
                }
            }

            return zones.Count - 1;
        }
    }
}
