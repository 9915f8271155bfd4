/*
 * Fills an activity detail screen from an activity record, its route detail and a rider's sample
 * buffers, then keeps the route and upload-status panels current. Awake resolves the route
 * manager, activity manager and current user through IoC, finds its screen and calls
 * SubscribeEvents. SetActivityData must run before anything else, because it stores the activity
 * and route id that the favourite, rating and reupload callbacks and both message handlers rely
 * on. A missing buffer turns averages and maxima into NaN, and a power or heart-rate buffer with
 * no valid samples leaves its zone lists null.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailController : BaseScreenController,
        IHandle<RouteDetailRefreshedMessage>,
        IHandle<ActivityImportRefreshedMessage>
    {
        private ActivityDetailScreenBase screen;
        private IRouteManager routeManager;
        private IActivityManager activityManager;
        private UserData user;
        private ActivityData data;
        private int routeId;

        private UnitSystem unitSystem => user.UnitSystem;

        protected override void Awake()
        {
            base.Awake();

            screen = GetScreen<ActivityDetailScreenBase>();

            routeManager = IoC.Get<IRouteManager>();
            activityManager = IoC.Get<IActivityManager>();
            user = IoC.Get<IUserManager>().GetUser();

            SubscribeEvents();
        }

        public void SetActivityData(ActivityData data, ActivityImportState importState, RouteRider rider, double trainingTime)
        {
            this.data = data;
            var route = routeManager.GetRouteDetail(data.RouteId);
            // The route id is taken from the fetched route detail. Favourite, rating and
            // refresh-message filtering all use this stored value.
            routeId = route.Id;
            
            // An activity with a null or empty name shows the route's name instead.
            screen.SetTitle(route.RouteInfo.CountryCode, string.IsNullOrEmpty(data.Name) ? route.RouteInfo.Name : data.Name);

            var averageHr = GetAverageValue(rider, SydenorAttribute.HeartRate);
            var averageCad = GetAverageValue(rider, SydenorAttribute.Cadence);
            var averagePow = GetAverageValue(rider, SydenorAttribute.Power);
            var averageSpeed = GetAverageValue(rider, SydenorAttribute.Speed);
            var maxAlt = GetMaxValue(rider, SydenorAttribute.Altitude);
            var work = rider.Work;
            
            // The start time is converted from UTC to local time. Work is passed twice: once raw,
            // and once as the difficulty level derived from it.
            screen.SetActivityInfo(data.StartTimeUtc.ToLocalTime(), GetDifficulty(work), rider.TrainingStressScore, rider.IntesityFactor, 
                averageHr, averageCad, averagePow, averageSpeed, unitSystem,
                data.TotalTime, trainingTime, data.Distance, maxAlt, rider.Climb, work);
            
            SetRouteData(route);
            // UpdateRouteRating is handed to the screen, so a rating picked in the UI goes
            // straight to the route manager for the stored route id.
            screen.SetRatingView(UpdateRouteRating);

            List<double> powerZones = null;
            List<double> powerZonesTime = null;
            var powerBuffer = rider.GetSamplesBuffer(SydenorAttribute.Power);
            // Zone distributions are computed only when the buffer exists and holds valid samples.
            // Otherwise both lists stay null and SetZones receives nulls for that metric.
            if (powerBuffer != null && powerBuffer.ValidCount > 0)
            {
                powerZones = ActivityHelper.GetPercentTimeInZones(user.PowerZones, powerBuffer.Samples);
                powerZonesTime = ActivityHelper.GetTimeInZones(user.PowerZones, powerBuffer.Samples);
            }
            
            List<double> hrZones = null;
            List<double> hrZonesTime = null;
            var hrBuffer = rider.GetSamplesBuffer(SydenorAttribute.HeartRate);
            if (hrBuffer != null && hrBuffer.ValidCount > 0)
            {
                hrZones = ActivityHelper.GetPercentTimeInZones(user.HrZones, hrBuffer.Samples);
                hrZonesTime = ActivityHelper.GetTimeInZones(user.HrZones, hrBuffer.Samples);
            }
            
            screen.SetZones(powerZonesTime, powerZones, hrZonesTime, hrZones);
            screen.SetImportState(importState, data.Id, ShowTrainingDiary, Reupload);
        }

        /// <summary>
        /// Maps work to a level index by returning the first index whose threshold exceeds work /
        /// 1000. For example, work = 500000 gives 500, which passes 0, 227.27 and 454.55 but is
        /// below 681.82, so the result is 3. NaN gives 0, a negative value gives 0, and anything at
        /// or beyond the last threshold gives levels.Length, which is 10.
        /// </summary>
        private int GetDifficulty(double work)
        {
            if (double.IsNaN(work))
            {
                return 0;
            }
            
            // Difficulty Levels in KilloJoules
            double[] levels = {
                0,
                227.27272727272725,
                454.5454545454545,
                681.8181818181818,
                909.090909090909,
                1136.3636363636363,
                1818.181818181818,
                2272.7272727272725,
                2727.272727272727,
                112232.72727272726
            };

            for (var i = 0; i < levels.Length; i++)
            {
                if (work / 1000 < levels[i])
                {
                    return i;
                }
            }

            return levels.Length;
        }

        public void SetFavouriteRoute(bool favourite)
        {
            if (favourite)
            {
                routeManager.AddToFavourites(routeId);
            }
            else
            {
                routeManager.RemoveFromFavourites(routeId);
            }
        }

        public void UpdateRouteRating(int rating)
        {
            routeManager.RateRoute(routeId, rating);
        }

        private void SetRouteData(RouteDetailData route)
        {
            if (screen == null || route == null)
            {
                return;
            }
            
            // Picks the highest quality among the route's videos, or 0 when the route has no
            // video, so Max never runs on the no-video case.
            var maxQuality = route.RouteInfo.HasVideo ? route.RouteInfo.Videos.Max(v => v.Quality) : 0;
            
            screen.SetRouteDetail(route.RouteInfo.Rating, route.RouteInfo.Length, route.RouteInfo.AvgSlope,
                route.RouteInfo.MaxSlope, route.Record.TotalSeconds, route.RouteInfo.IsFavourite,
                maxQuality, unitSystem, route.RouteInfo.Certification, route.RouteInfo.VideoScreen, 
                route.RouteInfo.Profile, SetFavouriteRoute);
        }

        private void ShowTrainingDiary(int activityId)
        {
            Application.OpenURL(SydenorUris.GetUrlForActivityDetail(user.Username, activityId));
        }

        private void Reupload()
        {
            activityManager.StartImport(data);
        }

        /// <summary>
        /// Route refreshes for other routes are ignored. A matching one redraws the route panel
        /// with the new detail.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (message.RouteId == routeId)
            {
                SetRouteData(message.RouteDetail);
            }
        }

        public void Handle(ActivityImportRefreshedMessage message)
        {
            // Import updates belong to one local activity. Messages for any other local id leave
            // the screen untouched.
            if (message.LocalId != data.LocalId)
            {
                return;
            }
            
            screen.SetImportState(message.Import.State, message.ActivityId, ShowTrainingDiary, Reupload);
        }
        
        /// <summary>
        /// Returns the buffer's average, or NaN when the rider has no buffer for the attribute.
        /// GetMaxValue follows the same rule for the maximum.
        /// </summary>
        private double GetAverageValue(RouteRider rider, SydenorAttribute attribute)
        {
            var buffer = rider.GetSamplesBuffer(attribute);
            if (buffer != null)
            {
                return buffer.Average;
            }
            return double.NaN;
        }
        
        private double GetMaxValue(RouteRider rider, SydenorAttribute attribute)
        {
            var buffer = rider.GetSamplesBuffer(attribute);
            if (buffer != null)
            {
                return buffer.Maximum;
            }
            return double.NaN;
        }
    }
}
