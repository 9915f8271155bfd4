/*
 * Mirrors a remote rider from network messages. Each message stores the reported speed as a
 * target, along with power and cadence, projects the reported distance forward by the data's age,
 * and records the gap to the local RouteDistance; gaps over 50 are snapped at once. Each frame,
 * UpdateCurrentValues adds a bounded speed offset to work off smaller gaps. Once no message has
 * arrived for more than 5 seconds, it ramps speed toward zero before advancing RouteDistance,
 * clamped to the route length.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.User;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders {
    public class NetRider : Rider, IRouteRider {
        private double power;
        private double targetSpeed;
        /// <summary>
        /// 255 marks an unknown cadence, which is read back as NaN.
        /// </summary>
        private byte cadence = 255;
        private bool firstNetUpdateCompleted;
        private TimeSpan lastNetUpdate = Clock.Now;
        /// <summary>
        /// Reported minus local distance at the last message; a positive value means the remote
        /// rider is ahead.
        /// </summary>
        private double distanceGapOnRecive;
        private double lastNetUpdateDataAge; //RiderRuntimeData.Time in seconds
        /// <summary>
        /// Share of the gap already worked off; once it equals distanceGapOnRecive, the correction
        /// stops.
        /// </summary>
        private double correctedDistanceGap;
        
        public NetRider(int userID, Trajectory route) {
            UserId = userID;
            Route = route;
        }

        public Trajectory Route { get; private set; }
        public double RouteDistance { get; set; }
        /// <summary>
        /// The rider counts as finished either by its reported status or by reaching the route end.
        /// </summary>
        public bool IsAtFinish => Status == RiderStatus.Finished || RouteDistance >= Route.Length;
        public int JerseyId { get; private set; }
        public RiderStatus Status { get; private set; }
        /// <summary>
        /// Seconds since the last message arrived, plus how old its data already was when sent.
        /// </summary>
        public double LastUpdateAge => Clock.SecondsSince(lastNetUpdate) + lastNetUpdateDataAge;

        public void BackToStart() {
        }

        public override double GetCurrentValue(SydenorAttribute attribute) {
            switch (attribute) {
                case SydenorAttribute.Cadence:
                    if (cadence == 255) {
                        return double.NaN;
                    }
                    return cadence;
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Power:
                    return power;
                case SydenorAttribute.Distance:
                    return RouteDistance;
            }
            return double.NaN;
        }
        public void UpdateWithNetworkData(RiderRuntimeData data) {
            if (data.Status != RiderStatus.Running) {
                //Force update to avoid gap errors
                data.Speed = 0.0f;
            }

            Status = data.Status;
            var dataDeltaTime = (double)data.Time / 1000.0; //data age in Seconds
            // e.g. Time 400 and Speed 8 move the reported distance 3.2 forward before it is capped
            // at the route length.
            var dataDist = (float)dataDeltaTime * data.Speed; // in meter
            double newDataDistance = Math.Min(data.Distance + dataDist, Route.Length); //in meter
            targetSpeed = data.Speed;
            
            power = (int)data.Power;
            cadence = data.CadenceInner;
            lastNetUpdateDataAge = data.Time * 0.001;

            lastNetUpdate = Clock.Now;

            // The first message places the rider directly, so its gap starts at zero.
            if (!firstNetUpdateCompleted) {
                RouteDistance = newDataDistance;
                firstNetUpdateCompleted = true;
            }
            
            distanceGapOnRecive =  newDataDistance - RouteDistance;
            // Resetting the covered share restarts the correction for the new gap on the next
            // frame.
            correctedDistanceGap = 0.0;
            if (Math.Abs(distanceGapOnRecive) > 50.0) {
                //Too large gap to fix via speed change, need to sync distance first
                RouteDistance = Math.Min(newDataDistance, Route.Length);
                distanceGapOnRecive = 0.0;
            }
        }

        public void UpdateWithNetworkOnlineRaceData(RiderRuntimeData data, TimeSpan timeFromStart, uint latency) {
            // Age of the data in ms, counting link latency; e.g. 12000 - 11800 + 100 = 300, which
            // at speed 10 projects the distance 3 forward. Math.Max below keeps a negative age
            // from moving it back.
            double overagedMilliseconds = timeFromStart.TotalMilliseconds - data.Time + latency;

            if (data.Status != RiderStatus.Running) {
                //Force update to avoid gap errors
                data.Speed = 0.0f;
            }

            Status = data.Status;
            var dataDist = Math.Max(0.0, overagedMilliseconds * 0.001f * data.Speed); // in meter
            double newDataDistance = Math.Min(data.Distance + dataDist, Route.Length); //in meter
            targetSpeed = data.Speed;
            
            power = (int)data.Power;
            cadence = data.CadenceInner;
            // Lag is already folded into the projection, so LastUpdateAge counts only the time
            // since arrival.
            lastNetUpdateDataAge = 0;

            lastNetUpdate = Clock.Now;

            if (!firstNetUpdateCompleted) {
                RouteDistance = newDataDistance;
                firstNetUpdateCompleted = true;
            }
            
            distanceGapOnRecive =  newDataDistance - RouteDistance;
            correctedDistanceGap = 0.0;
            if (Math.Abs(distanceGapOnRecive) > 50.0) {
                //Too large gap to fix via speed change, need to sync distance first
                RouteDistance = Math.Min(newDataDistance, Route.Length);
                distanceGapOnRecive = 0.0;
            }
        }

        private Color GetColorFromMPColor(MPColor c) {
            // MPColor channels in 0..255 are scaled to Unity's 0..1 floats.
            return new Color(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f);
        }
        
        public void UpdateWithNetworkInfo(RiderInfo info) {
            AvatarUrl = info.AvatarUrl;
            UserColor = GetColorFromMPColor(info.Color);
            SkinColor = GetColorFromMPColor(info.ColorSkin);
            JerseyId = info.JerseyId;
            Ftp = info.Ftp;
            Weight = info.Weight;
            Name = info.Username;
            // A gender value of 0 maps to Male, and any other value maps to Female.
            Gender = (Convert.ToInt16(info.Gender) == 0) ? UserGender.Male : UserGender.Female;
            // Info messages also count as contact, which resets the stale-data countdown.
            lastNetUpdate = Clock.Now;
        }
        
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
            // Runs on frame time, so a zero-length frame leaves speed and position untouched.
            if (deltaTime <= 0.0) {
                return;
            }

            if (correctedDistanceGap != distanceGapOnRecive) {
                double fixTimeSec = 0.5f;
                // The gap is worked off at up to 10 per 0.5 s; e.g. with a gap of 4 and a 0.1 s
                // frame, diff is 4, speed is target + 4, and the covered share grows by 0.8.
                double diff = Mathf.Clamp((float)distanceGapOnRecive, -10f, 10f);
                correctedDistanceGap += diff * (deltaTime / fixTimeSec);
                //Clamp to distanceGap before gap fix
                if (diff < 0.0 && correctedDistanceGap < distanceGapOnRecive) {
                    diff -= ((correctedDistanceGap - distanceGapOnRecive) * fixTimeSec / deltaTime);
                    correctedDistanceGap = distanceGapOnRecive;
                } else if (diff > 0.0 && correctedDistanceGap > distanceGapOnRecive) {
                    diff -= ((correctedDistanceGap - distanceGapOnRecive) * fixTimeSec / deltaTime);
                    correctedDistanceGap = distanceGapOnRecive;
                }

                Speed = targetSpeed + diff;
            } else {
                Speed = targetSpeed;
            }
            
            if (LastUpdateAge > 5.0) {
                //No samples for the 5 seconds, predict the stopping
                Speed = Mathf.Clamp((float)targetSpeed * (float)(10.0 - LastUpdateAge) / (float)5, 0.0f, (float)targetSpeed);
            }

            double speedChange = Speed * deltaTime;
            RouteDistance += speedChange;
            // The route length caps the distance, so IsAtFinish turns true at the end.
            RouteDistance = Math.Min(RouteDistance, Route.Length);
        }

        public override bool SupportAttribute(SydenorAttribute attribute) {
            return attribute == SydenorAttribute.Speed ||
                   attribute == SydenorAttribute.Power ||
                   attribute == SydenorAttribute.Cadence;
        }
    }
}
