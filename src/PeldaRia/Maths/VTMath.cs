using System;
using System.Numerics;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Small numeric helpers: clamping, bounds, linear interpolation, rounding to a step.
    /// </summary>
    public static class VTMath
    {
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }

        /// <summary>Clamps a value to [min, max]; NaN becomes min.</summary>
        public static double ClampDecimal(this double value, double min, double max)
        {
            return double.IsNaN(value) ? min : Clamp(value, min, max);
        }

        /// <summary>True when min &lt;= value &lt;= max.</summary>
        public static bool InBounds<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        /// <summary>a + (b - a) * t, not clamped.</summary>
        public static T Lerp<T>(T a, T b, T t) where T : IFloatingPoint<T>
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Value at x of the line through (x0, y0) and (x1, y1), not clamped; y0 when x0 equals x1.
        /// </summary>
        public static T Lerp<T>(T x0, T y0, T x1, T y1, T x) where T : IFloatingPoint<T>
        {
            if (x1 == x0)
                return y0;
            return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }

        /// <summary>Where value lies between a (0) and b (1), not clamped; 0 when a equals b.</summary>
        public static double InverseLerp(double a, double b, double value)
        {
            if (a == b)
                return 0;
            return (value - a) / (b - a);
        }

        /// <summary>Rounds to the nearest multiple of step (halves away from zero).</summary>
        public static double Round(double value, double step)
        {
            return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }

        public static double KilometerPerHourToMetersPerSecond(double kilometersPerHour)
        {
            return kilometersPerHour / 3.6;
        }
    }
}
