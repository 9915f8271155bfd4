/*
 * Moves a real rider along a Trajectory. Each update turns current power into a target speed with
 * RiderMath on the route slope and limits how fast speed may change. It then advances both the
 * total Distance and RouteDistance and accumulates climb. Crossing the route's end raises
 * FinishLineCrossed once and stamps FinishTimeUtc; BackToStart resets the position so the event
 * can fire again.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders
{
    public class RouteRider : RealRider, IRouteRider
    {
        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action FinishLineCrossed = () => { };

        public RouteRider(UserData userData, Trajectory route) : base(userData)
        {
            this.Route = route;
            AvatarUrl = userData.AvatarUrl;
            JerseyId = userData.JerseyId;
            samplesBuffers.Add(SydenorAttribute.Latitude, new Sample.ActivityValuesBuffer());
            samplesBuffers.Add(SydenorAttribute.Longitude, new Sample.ActivityValuesBuffer());
            samplesBuffers.Add(SydenorAttribute.Altitude, new Sample.ActivityValuesBuffer());
        }

        public double RealityLevel { get; set; } = 1.0;

        public Trajectory Route { get; private set; }

        public double RouteDistance { get; set; }

        #region Rider values

        public double Climb { get; private set; }

        public double MaxSlope { get; private set; } = double.NaN;

        #endregion

        #region Status

        public bool IsAtFinish
        {
            get { return RouteDistance >= Route.Length; }
        }

        public DateTime FinishTimeUtc { get; private set; } = DateTime.MinValue;

        #endregion

        public int JerseyId { get; private set; }

        #region Base Interface Rider

        /// <summary>
        /// Distance, Climb and the sample buffers are kept; only route position, speed and finish
        /// time are reset.
        /// </summary>
        public void BackToStart()
        {
            RouteDistance = 0;
            Speed = 0;
            FinishTimeUtc = DateTime.MinValue;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Latitude)
                return Route.GetLatLon(RouteDistance).x;

            if (attribute == SydenorAttribute.Longitude)
                return Route.GetLatLon(RouteDistance).y;

            if (attribute == SydenorAttribute.Altitude)
                return Route.GetElevation(RouteDistance);

            return base.GetCurrentValue(attribute);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // Paused or rewound training time leaves the rider unchanged.
            if (deltaTrainingTime <= 0.0)
                return;

            var power = GetCurrentValue(SydenorAttribute.Power);

            if (double.IsNaN(power))
                power = 0;

            var slope = Route.GetSlope(RouteDistance);

            // MaxSlope tracks the route's raw slope, before RealityLevel scaling.
            if (double.IsNaN(MaxSlope))
                MaxSlope = slope;
            else
                MaxSlope = Math.Max(MaxSlope, slope);

            // Only climbs are scaled: a slope of 0.08 with RealityLevel 0.5 becomes 0.04, while
            // descents keep their full slope.
            if (slope > 0)
                slope *= RealityLevel;

            var targetSpeed = RiderMath.Speed(power, slope, Weight + BikeWeight);

            // For example, with Speed 5, a target of 9 and 1 s elapsed, the result is clamped to
            // 6.
            var maxSpeedChange = deltaTrainingTime * MaxSpeedChange;
            Speed = VTMath.Clamp(targetSpeed, Speed - maxSpeedChange, Speed + maxSpeedChange);

            if (Speed > MaxSpeed)
            {
                Speed = MaxSpeed;
            }

            // Snaps slow coasting to a full stop when there is no power and no descent.
            if (Speed < 1 && targetSpeed < 1 && slope <= 0 && power == 0)
            {
                Speed = 0;
            }

            var lastCheckpointDistance = RouteDistance;
            var dist = Speed * deltaTrainingTime;
            // Distance includes any overshoot past the route end, while RouteDistance is clamped
            // to Route.Length.
            Distance += dist;
            RouteDistance += dist;
            RouteDistance = Math.Min(RouteDistance, Route.Length);

            if (lastCheckpointDistance < Route.Length && RouteDistance >= Route.Length)
            {
                FinishTimeUtc = DateTime.UtcNow;
                FinishLineCrossed();
            }

            var climb = Route.GetClimbBetween(lastCheckpointDistance, RouteDistance);
            Climb += climb;
        }

        #endregion
    }
}
