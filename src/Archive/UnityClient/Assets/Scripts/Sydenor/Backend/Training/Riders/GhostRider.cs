/*
 * Simulates a ghost rider on a route from replayed samples. SetCurrentSample keeps the latest
 * value per attribute, and each training step turns the stored power and the route slope at
 * RouteDistance into a rate-limited speed that advances RouteDistance up to the route length.
 * GetCurrentValue and SupportAttribute answer Speed from the simulation and every other attribute
 * from the stored samples, giving NaN or false for types never received.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders {
    public class GhostRider : Rider, IRouteRider {
        private const double MinPower = 100.0;
        
        /// <summary>
        /// One entry per attribute type; a newer sample of the same type replaces the older value.
        /// </summary>
        protected Dictionary<SydenorAttribute, double> allSamples;
        public double BikeWeight { get; set; } = 9.0;
        public double RealityLevel { get; set; } = 1.0;

        public GhostRider(Trajectory route) {
            Route = route;
            Gender = UserGender.Male;
            SkinColor = Color.white;
            UserColor = Color.red;
            Weight = 70.0;
            allSamples = new Dictionary<SydenorAttribute, double>();
        }

        public Trajectory Route { get; private set; }
        public double RouteDistance { get; set; }
        public bool IsAtFinish => RouteDistance >= Route.Length;
        public int JerseyId { get; }

        public void BackToStart() {
        }
        public void SetCurrentSample(TrainingSample sample) {
            allSamples[sample.Type] = sample.Value;
        }
        
        public override double GetCurrentValue(SydenorAttribute attribute) {
            if (attribute == SydenorAttribute.Speed) {
                return Speed;
            }
            if (allSamples.TryGetValue(attribute, out var value)) {
                return value;
            }
            return double.NaN;
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
            if (deltaTrainingTime <= 0.0) {
                return;
            }

            double power = GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(power)) {
                power = 0.0;
            }
            // Missing power counts as 0 and is then lifted, like any value under 100, to MinPower.
            if (power < MinPower) {
                power = MinPower;
            }
            
            double slope =  Route.GetSlope(RouteDistance);
            // Only climbs are scaled by RealityLevel: a slope of 0.06 at level 0.5 becomes 0.03,
            // while -0.06 stays -0.06.
            if(slope > 0.0) {
                slope *= RealityLevel;
            }

            double targetSpeed = RiderMath.Speed(power, slope, Weight + BikeWeight);

            double speedChangeRate = 1.0;
            // Speed moves toward the target by at most 1 per second of training time, then is
            // capped at 20.
            double maxSpeedChange = deltaTrainingTime * speedChangeRate;
            Speed = VTMath.Clamp(targetSpeed, Speed - maxSpeedChange, Speed + maxSpeedChange);
            
            if (Speed > 20.0) {
                Speed = 20.0;
            }

            if (Speed < 1.0 && targetSpeed < 1.0 && slope <= 0.0 && power == 0.0) {
                Speed = 0.0;
            }
            
            double distanceChange = Speed * deltaTrainingTime;
            RouteDistance += distanceChange;
            // Clamping to the route length stops the ghost at the end, where IsAtFinish turns
            // true.
            RouteDistance = Math.Min(RouteDistance, Route.Length);
        }

        public override bool SupportAttribute(SydenorAttribute attribute) {
            if (attribute == SydenorAttribute.Speed) {
                return true;
            }
            return allSamples.ContainsKey(attribute);
        }
    }
}
