/*
 * Advances a free-ride rider on a flat road from its measured power. Each training step, the
 * flat-road speed for that power becomes a target that the current speed approaches at a bounded
 * rate, and the resulting speed is integrated into distance.
 */
using System;
using PeldaRia.Maths;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders {
    public class FreeRideRider : RealRider {
        public const double DefaultPowerResistance = 100.0;

        public double PowerResistance { get; set; } = DefaultPowerResistance;

        public FreeRideRider(UserData userData) : base(userData) {
        }

        // the speed the rider's power gives on a flat road, changed at most MaxSpeedChange m/s each second
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
            if (deltaTrainingTime <= 0.0) {
                return;
            }

            double power = GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(power)) {
                power = 0.0;
            }

            double targetSpeed = RiderMath.Speed(power, 0.0, Weight + BikeWeight);
            double maxSpeedChange = deltaTrainingTime * MaxSpeedChange;
            // Speed moves at most deltaTrainingTime * MaxSpeedChange from its last value, then is
            // capped at MaxSpeed; e.g. a 0.5 s step with a limit of 2 allows a change of ±1.
            Speed = Math.Min(MaxSpeed, VTMath.Clamp(targetSpeed, Speed - maxSpeedChange, Speed + maxSpeedChange));
            Distance += Speed * deltaTrainingTime;
        }
    }
}
