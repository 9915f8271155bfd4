using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training {
    public class RouteTraining : BaseTraining<RouteRider> {
        protected const double PausePowerResistance = 100.0;
        
        private double lastSetSlopeTrainingTime;
        private double lastSetPowerTrainingTime;
        private RouteDetailData routeData;
        private double realityLevel;
        
        
        public RouteTraining(RouteDetailData routeData, UserData userData, bool race) {
            this.routeData = routeData;

            Route = new Trajectory();
            List<GeoPoint> routePoints = new List<GeoPoint>();
            foreach (var g in routeData.Geometry) {
                routePoints.Add(new GeoPoint(g.Latitude, g.Longitude, g.Altitude));
            }
            Route.Load(routePoints);
            
            RouteId = routeData.Id;
            Race = race;
            
            MainRider = new RouteRider(userData, Route);
            MainRider.Id = 1;

#if UNITY_ANALYTICS
                UnityEngine.Analytics.Analytics.SetUserId(MainRider.Name);
#endif
        }

        public Trajectory Route { get; protected set; }
        public int RouteId { get; protected set; }
        public bool Race { get; protected set; }

        public double RealityLevel {
            get => realityLevel;
            set {
                realityLevel = value;
                MainRider.RealityLevel = value;
            }
        }

        private Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
        private Dictionary<int, NetRider> netRiders = new Dictionary<int, NetRider>();
        private Dictionary<int, NetRider> netRiderByUserID = new Dictionary<int, NetRider>();
        
        private Dictionary<double, double> splitResults = new Dictionary<double, double>();
        public VirtualRider[] GetVirtualRiders() => virtualRiders.Values.ToArray();
        public NetRider[] GetNetRiders() => netRiders.Values.ToArray();
        public List<IRouteRider> GetAllRiders() {
            List<IRouteRider> riders = new List<IRouteRider>();
            riders.AddRange(GetVirtualRiders());
            riders.AddRange(GetNetRiders());
            riders.Add(MainRider);
            return riders;
        }

        public void SetSplitResult(double splitDistance, double time) {
            splitResults[splitDistance] = time;
        }
        
        public void AddVirtualRider(VirtualRider rider) {
            rider.Id = GenerateRiderId();
            virtualRiders.Add(rider.Id, rider);
        }

        public NetRider GetNetRiderByUserID(int userId) {
            if(!netRiderByUserID.ContainsKey(userId)) {
                return null;
            }
            return netRiderByUserID[userId];
        }

        public void AddNetRider(NetRider rider) {
            rider.Id = GenerateRiderId();
            netRiders.Add(rider.Id, rider);
            netRiderByUserID.Add(rider.UserId, rider);
        }

        public void RemoveNetRider(NetRider rider) {
            if (netRiders.ContainsKey(rider.Id)) {
                netRiders.Remove(rider.Id);
                netRiderByUserID.Remove(rider.UserId);
            }
        }

        public void RemoveNetRiders() {
            netRiders.Clear();
            netRiderByUserID.Clear();
        }

        protected override void UpdateRiders() {
            base.UpdateRiders();

            foreach (var rider in virtualRiders.Values) {
                rider.Update(Time);
            }
                        
            foreach (var rider in netRiders.Values) {
                rider.Update(Time);
            }
        }

        protected override void UpdateResistance() {
            if (IsRunning) {
                if ((Time - lastSetSlopeTrainingTime) >= 1.0) {

                    double slope = Route.GetSlope(MainRider.RouteDistance);
                    if(slope > 0.0) {
                        slope *= RealityLevel;
                    }

                    bikeManager.DeviceSet.ResistanceController?.SetTargetSlope(slope);
                    lastSetSlopeTrainingTime = Time;
                }
            }
            
            if (IsPaused) {
                if ((Time - lastSetPowerTrainingTime) >= 1.0) {
                    bikeManager.DeviceSet.ResistanceController?.SetTargetPower((int)PausePowerResistance);
                    lastSetPowerTrainingTime = Time;
                }
            }
        }

        protected override List<int> GetAllRidersIds() {
            var ids = base.GetAllRidersIds();
            foreach (var rider in virtualRiders.Values) {
                ids.Add(rider.Id);
            }
            foreach (var rider in netRiders.Values) {
                ids.Add(rider.Id);
            }
            return ids;
        }

        public override ActivityData CreateActivity() {
            ActivityData activity = base.CreateActivity();

            activity.Name = routeData.RouteInfo.Name;
            activity.TrainingType = ActivityTrainingType.Route;
            activity.RouteId = RouteId;
            activity.Climb = MainRider.Climb;
            activity.Race = Race && MainRider.IsAtFinish;

            if (activity.Race) {
                activity.TotalTime = Timer.Time;
                activity.Splits = new List<ActivitySplitData>(splitResults.Keys.Select((x) => new ActivitySplitData(x, splitResults[x])));
            }

            return activity;
        }
    }
}
