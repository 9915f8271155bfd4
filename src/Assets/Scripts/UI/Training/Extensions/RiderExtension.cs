/*
 * Turns a UI-level attribute into a current numeric reading from a RealRider, and reports through
 * support whether the rider supports the underlying sensor attribute. Raw attributes are read
 * straight through. Zone, FTP percentage and watts-per-weight values are derived from heart rate
 * or power combined with UserData.
 */
namespace Sydenor.UI.Training.Extensions
{
    using System;
    using Sydenor.Backend;
    using Sydenor.Backend.Training.Riders;
    using Sydenor.Backend.User;
    using Sydenor.UI.Device;

    public static class RiderExtension
    {
        /// <summary>
        /// Returns NaN when a derived value cannot be computed. Support is reported separately and
        /// is not checked before the read, so callers decide how to show unsupported values.
        /// </summary>
        public static double GetCurrentValue(
            this RealRider rider,
            UiSydenorAttribute attribute,
            out bool support,
            UserData userData = null)
        {
            // Stays false if the method throws for missing userData, because that check comes
            // before support is assigned.
            support = false;

            double value;
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    support = rider.SupportAttribute(SydenorAttribute.HeartRate);
                    return rider.GetCurrentValue(SydenorAttribute.HeartRate);
                case UiSydenorAttribute.HeartRateZone:
                    // userData is required only for HeartRateZone, PowerZone, Ftp and WKG;
                    // HeartRate, Cadence, Speed and Power ignore it.
                    if (userData == null)
                    {
                        throw new ArgumentNullException(
                            nameof(userData),
                            $"userData should not be null for attribute");
                    }

                    support = rider.SupportAttribute(SydenorAttribute.HeartRate);
                    value = rider.GetCurrentValue(SydenorAttribute.HeartRate);
                    // A NaN reading or a missing zone table gives NaN instead of a zone.
                    if (double.IsNaN(value) || userData.HrZones == null)
                    {
                        return double.NaN;
                    }

                    return userData.HrZones.GetZone(value);
                case UiSydenorAttribute.Cadence:
                    support = rider.SupportAttribute(SydenorAttribute.Cadence);
                    return rider.GetCurrentValue(SydenorAttribute.Cadence);
                case UiSydenorAttribute.Speed:
                    support = rider.SupportAttribute(SydenorAttribute.Speed);
                    return rider.GetCurrentValue(SydenorAttribute.Speed);
                case UiSydenorAttribute.Power:
                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    return rider.GetCurrentValue(SydenorAttribute.Power);
                case UiSydenorAttribute.PowerZone:
                    if (userData == null)
                    {
                        throw new ArgumentNullException(
                            nameof(userData),
                            $"userData should not be null for attribute");
                    }

                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    value = rider.GetCurrentValue(SydenorAttribute.Power);
                    // A NaN power reading or missing power zones gives NaN.
                    if (double.IsNaN(value) || userData.PowerZones == null)
                    {
                        return double.NaN;
                    }

                    return userData.PowerZones.GetZone(value);
                case UiSydenorAttribute.Ftp:
                    if (userData == null)
                    {
                        throw new ArgumentNullException(
                            nameof(userData),
                            $"userData should not be null for attribute");
                    }

                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    value = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(value) || userData.Ftp <= 0)
                    {
                        return double.NaN;
                    }

                    // Percent of FTP: 250 with an FTP of 200 gives 100 * 250 / 200 = 125. A zero
                    // or negative FTP returns NaN, which avoids dividing by zero.
                    return 100 * value / userData.Ftp;
                case UiSydenorAttribute.WKG:
                    if (userData == null)
                    {
                        throw new ArgumentNullException(
                            nameof(userData),
                            $"userData should not be null for attribute");
                    }

                    support = rider.SupportAttribute(SydenorAttribute.Power);
                    value = rider.GetCurrentValue(SydenorAttribute.Power);
                    if (double.IsNaN(value) || userData.Weight <= 0)
                    {
                        return double.NaN;
                    }

                    // For example, 300 with a weight of 75 gives 4.0. The weight must be positive,
                    // or the result is NaN.
                    return value/userData.Weight;
                default:
                    // Any attribute not handled above throws.
                    throw new ArgumentOutOfRangeException(
                        nameof(attribute),
                        attribute,
                        null);
            }
        }
    }
}
