/*
 * Estimates steady riding speed from power, slope and total mass, using a gravity, rolling
 * resistance and cubic drag model.
 */
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public static class RiderMath
    {
        private const double DragFactor = 0.21;
        private const double g = 9.81;
        private const double Coef_RR = 0.007;
        private const double RR_double_speed = 100.0;

        /// <summary>
        /// Steps speed up by 0.1 until the modelled watts reach the given power, then returns that
        /// speed. On flat or uphill ground the search starts at 0 with 0 watts, so power ≤ 0
        /// returns 0. Downhill it starts at 0.1, where negative gravity watts let the search run on
        /// to a higher speed.
        /// </summary>
        public static double Speed(double power, double slope, double weight)
        {
            double speed = 0.0;
            double total_watts = 0.0;
            if (slope < 0)
            {
                // downhill
                speed = 0.1;
                double gravity_watts = weight * g * slope * speed;
                double rolling_resistance_watts = Coef_RR * (1 + speed / RR_double_speed) * weight * speed * g;
                double drag_watts = DragFactor * (speed * speed * speed);
                total_watts = gravity_watts + rolling_resistance_watts + drag_watts; // slope is negative, so gravity_watts will be negative
            }
            while (total_watts < power)
            {
                speed += 0.1;
                double gravity_watts = weight * g * slope * speed;
                double rolling_resistance_watts = Coef_RR * (1 + speed / RR_double_speed) * weight * speed * g;
                double drag_watts = DragFactor * (speed * speed * speed);
                total_watts = gravity_watts + rolling_resistance_watts + drag_watts;
            }
            return speed;
        }
    }
}
