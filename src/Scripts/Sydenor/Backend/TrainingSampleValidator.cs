/*
 * Checks training samples before use: a sample must exist, hold a non-NaN value inside its
 * attribute's range and be younger than a time window, which is five seconds unless given. Max and
 * Min are extension methods on SydenorAttribute that supply that range. The shorter IsValid
 * overloads fill in the clock time and the default window, then call the three-argument check.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend
{
    public static class TrainingSampleValidator
    {
        public static readonly TimeSpan DefaultSampleValidTimeSpan = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Attributes without a case get double.MaxValue, so their range check sets no practical
        /// upper limit.
        /// </summary>
        public static double Max(this SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Cadence:
                {
                    return 300;
                }
                case SydenorAttribute.Speed:
                {
                    return 50;
                }
                case SydenorAttribute.Power:
                {
                    return 6144;
                }
                case SydenorAttribute.HeartRate:
                {
                    return 250;
                }
                case SydenorAttribute.PowerBalance:
                {
                    return 100;
                }
                default:
                {
                    return double.MaxValue;
                }
            }
        }

        /// <summary>
        /// Each listed attribute has a lower bound of zero, so a negative reading fails; unlisted
        /// attributes get double.MinValue.
        /// </summary>
        public static double Min(this SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Cadence:
                {
                    return 0;
                }
                case SydenorAttribute.Speed:
                {
                    return 0;
                }
                case SydenorAttribute.Power:
                {
                    return 0;
                }
                case SydenorAttribute.HeartRate:
                {
                    return 0;
                }
                case SydenorAttribute.PowerBalance:
                {
                    return 0;
                }
                default:
                {
                    return double.MinValue;
                }
            }
        }

        public static bool IsValid(this TrainingSample value, TimeSpan currentTime)
        {
            return value.IsValid(currentTime, DefaultSampleValidTimeSpan);
        }

        public static bool IsValid(this TrainingSample value)
        {
            return value.IsValid(Clock.Now, DefaultSampleValidTimeSpan);
        }

        /// <summary>
        /// Conditions short-circuit left to right, so a null sample returns false before any member
        /// is read. The age test is strict: with a 5 s window a sample 4 s old passes and one
        /// exactly 5 s old fails, while a timestamp later than currentTime gives a negative age and
        /// passes.
        /// </summary>
        public static bool IsValid(this TrainingSample value, TimeSpan currentTime, TimeSpan validTimeSpan)
        {
            return value != null
                   && !double.IsNaN(value.Value)
                   && value.Value.InBounds(value.Type.Min(), value.Type.Max())
                   && currentTime - value.Timestamp < validTimeSpan;
        }
    }
}
