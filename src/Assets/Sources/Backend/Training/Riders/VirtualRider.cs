/*
 * Replays a recorded activity as a partner on a route. Values are looked up in the activity's
 * timeseries at TrainingTime minus timeOffset, and each update copies the recorded speed and
 * distance into Speed and RouteDistance. BackToStart moves timeOffset to the current training time
 * so the replay restarts from its beginning. The constructor first extends the recorded distance
 * series so it reaches the route end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    public class VirtualRider : Rider, IRouteRider
    {
        private double timeOffset;

        private Dictionary<SydenorAttribute, List<double>> allSamples;

        public VirtualRider(VirtualPartnerData partnerData, ActivityApiData activityData, Trajectory route)
        {
            // Jersey 1 and green/white colors apply until SetJerseyAndColors replaces them.
            JerseyId = 1;
            Name = partnerData.UserName;
            Gender = partnerData.UserGender;
            AvatarUrl = partnerData.UserAvatarUrl;
            UserColor = UnityEngine.Color.green;
            SkinColor = UnityEngine.Color.white;
            Ftp = partnerData.UserFtp;
            Weight = activityData.UserWeight;
            allSamples = activityData.Timeseries;
            Route = route;
            AddMissingSamples();
        }

        public void SetJerseyAndColors(UnityEngine.Color skinColor, UnityEngine.Color userColor, int jerseyId)
        {
            JerseyId = jerseyId;
            SkinColor = skinColor;
            UserColor = userColor;
        }

        #region IRouteRider

        public Trajectory Route { get; private set; }

        public double RouteDistance { get; set; }

        #endregion

        #region Status

        public bool IsAtFinish
        {
            get { return RouteDistance >= Route.Length; }
        }

        #endregion

        public int JerseyId { get; private set; }

        #region Base Interface Rider

        public void BackToStart()
        {
            RouteDistance = 0;
            Speed = 0;
            timeOffset = TrainingTime;
        }

        /// <summary>
        /// Attributes absent from the recording give NaN; otherwise ActivityValuesBuffer.GetValue
        /// picks the value for the replay time.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (!SupportAttribute(attribute))
                return double.NaN;

            var sampleTime = TrainingTime - timeOffset;
            return ActivityValuesBuffer.GetValue(allSamples[attribute], sampleTime);
        }

        /// <summary>
        /// Ignores both deltas. A NaN value keeps the previous Speed or RouteDistance, and
        /// RouteDistance is capped at the route length.
        /// </summary>
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            var speed = GetCurrentValue(SydenorAttribute.Speed);

            if (!double.IsNaN(speed))
            {
                Speed = speed;
            }

            var distance = GetCurrentValue(SydenorAttribute.Distance);

            if (!double.IsNaN(distance))
            {
                RouteDistance = Math.Min(distance, Route.Length);
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }

        #endregion

        #region Private methods

        private List<double> GetSamples(SydenorAttribute attribute)
        {
            List<double> values;
            if (allSamples.TryGetValue(attribute, out values))
                return values;
            return null;
        }

        /// <summary>
        /// Extends a recording that ends before the route does, appending distances in steps of the
        /// last valid speed. A NaN or below-1 speed is replaced by 5 so the loop always advances.
        /// For example, a last distance of 9990 on a 10000 route with speed 5 adds 9995 and 10000.
        /// Only the distance series grows.
        /// </summary>
        private void AddMissingSamples()
        {
            var distances = GetSamples(SydenorAttribute.Distance);
            if (distances == null || distances.Count == 0)
                return;

            var lastDistance = distances.Last();

            if (lastDistance >= Route.Length)
                return;

            var lastSpeed = ActivityValuesBuffer.GetLastValid(GetSamples(SydenorAttribute.Speed));
            if (double.IsNaN(lastSpeed) || lastSpeed < 1)
                lastSpeed = 5;

            while (lastDistance < Route.Length)
            {
                lastDistance += lastSpeed;
                distances.Add(lastDistance);
            }
        }

        #endregion
    }
}
