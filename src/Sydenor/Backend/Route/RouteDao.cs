/*
 * Caches a user's route data in local JSON storage. One index record holds every route summary
 * plus a mapping from category to route ids, and each route has separate records for its detail
 * and its virtual partners. Saves merge new summaries into the index by id. Each save also runs an
 * age cleanup that drops summaries not refreshed for 366 days, together with their per-route
 * records. Every key is scoped to the user id given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route
{
    public class RouteDao : BaseDao
    {
        private readonly int userId;

        /// <summary>
        /// Returned by the list loaders when nothing is stored; this one instance is shared by all
        /// DAOs and all calls.
        /// </summary>
        private static readonly List<RouteInfoData> emptyRoutesInfoList = new List<RouteInfoData>();

        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Age past LastRefreshed after which CleanupRoutes drops a cached route.
        /// </summary>
        private static readonly TimeSpan oldSpan = TimeSpan.FromDays(366);

        public RouteDao(int userId)
        {
            this.userId = userId;
        }

        public List<RouteInfoData> LoadRoutesInfo()
        {
            return storage
                   .LoadJson<RoutesInfoData>(GetRoutesInfoKey())
                   ?.Routes ?? emptyRoutesInfoList;
        }

        /// <summary>
        /// Results keep the stored route order, not the order of the mapping. Mapped ids that have
        /// no stored summary are left out without notice.
        /// </summary>
        public List<RouteInfoData> LoadRoutesInfo(int categoryId)
        {
            var routesInfo = storage.LoadJson<RoutesInfoData>(GetRoutesInfoKey());
            var idList = routesInfo?.Mapping.GetValueOrDefault(categoryId);
            if (idList == null || routesInfo.Routes == null)
            {
                return emptyRoutesInfoList;
            }

            return routesInfo
               .Routes
               .Where(route => idList.Contains(route.Id))
               .ToList();
        }

        /// <summary>
        /// Null when no index is stored or when no summary has this id.
        /// </summary>
        public RouteInfoData LoadRouteInfo(int routeId)
        {
            var routesInfo = storage.LoadJson<RoutesInfoData>(GetRoutesInfoKey());
            return routesInfo?
                .Routes
                .FirstOrDefault(routeInfo => routeInfo.Id == routeId);
        }

        /// <summary>
        /// Replaces the category's whole id list with exactly these routes. For example, saving
        /// routes 3 and 5 under category 2 maps it to [3, 5] even if it held [3, 4] before. Route 4
        /// keeps its summary until cleanup removes it.
        /// </summary>
        public void SaveRoutesInfo(int categoryId, IEnumerable<RouteInfoData> info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            var data = storage.LoadJson<RoutesInfoData>(GetRoutesInfoKey()) ?? new RoutesInfoData();
            UpdateInfo(data, info);
            UpdateMapping(data, categoryId, info);
            CleanupRoutes(data);
            storage.SaveJson(GetRoutesInfoKey(), data);
        }

        public RouteDetailData LoadRouteDetail(int routeId)
        {
            return storage.LoadJson<RouteDetailData>(GetRouteDetailKey(routeId));
        }

        /// <summary>
        /// Merges the embedded summary into the index but leaves category mappings as they are.
        /// </summary>
        public void SaveRouteDetail(int routeId, RouteDetailData route)
        {
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route));
            }

            var data = storage.LoadJson<RoutesInfoData>(GetRoutesInfoKey()) ?? new RoutesInfoData();
            UpdateInfo(data, new[] { route.RouteInfo });
            CleanupRoutes(data);

            storage.SaveJson(GetRouteDetailKey(routeId), route);
            storage.SaveJson(GetRoutesInfoKey(), data);
        }

        /// <summary>
        /// Category mappings keep the deleted id. This does no harm, because category loads return
        /// only ids that still have a summary.
        /// </summary>
        public void DeleteRouteDetail(int routeId)
        {
            var routesData = storage.LoadJson<RoutesInfoData>(GetRoutesInfoKey());
            if (routesData?.Routes != null)
            {
                routesData.Routes.RemoveAll(route => route.Id == routeId);
                storage.SaveJson(GetRoutesInfoKey(), routesData);
            }

            DeleteRouteDetailFile(routeId);
        }

        public List<VirtualPartnerData> LoadVirtualPartners(int routeId)
        {
            return storage.LoadJson<List<VirtualPartnerData>>(GetRouteVirtualPartnerKey(routeId));
        }

        /// <summary>
        /// An empty list is written as null, the same as passing null.
        /// </summary>
        public void SaveVirtualPartners(int routeId, IList<VirtualPartnerData> vps)
        {
            if (vps != null && vps.Count <= 0)
            {
                vps = null;
            }

            storage.SaveJson(GetRouteVirtualPartnerKey(routeId), vps);
        }

        /// <summary>
        /// Goes through a dictionary keyed by id, so an incoming summary replaces a stored one with
        /// the same id and new ids are added.
        /// </summary>
        private void UpdateInfo(RoutesInfoData routes, IEnumerable<RouteInfoData> info)
        {
            var infoDictionary = routes.Routes.ToDictionary(route => route.Id);
            foreach (var routeInfo in info)
            {
                infoDictionary[routeInfo.Id] = routeInfo;
            }

            routes.Routes = infoDictionary.Values.ToList();
        }

        private void UpdateMapping(RoutesInfoData routes, int categoryId, IEnumerable<RouteInfoData> info)
        {
            routes.Mapping[categoryId] = info.Select(route => route.Id).ToList();
        }

        /// <summary>
        /// Runs at most once per window. NextDeleteCheck is set to the time the oldest kept route
        /// will pass 366 days. Example: now is day 400 and routes were refreshed on days 10 and
        /// 100. The day-10 route (390 days old) is dropped, and the next check becomes day 100 +
        /// 366 = day 466. If no route is kept, the next check is now plus 366 days.
        /// </summary>
        private void CleanupRoutes(RoutesInfoData routes)
        {
            var now = DateTimeUtils.Now;
            if (routes.NextDeleteCheck > now)
            {
                return;
            }

            var oldRoutes = new List<RouteInfoData>();
            var oldestRouteAcceptable = now;
            foreach (var route in routes.Routes)
            {
                if (now - route.LastRefreshed > oldSpan)
                {
                    oldRoutes.Add(route);
                }
                else if (oldestRouteAcceptable > route.LastRefreshed)
                {
                    oldestRouteAcceptable = route.LastRefreshed;
                }
            }

            routes.NextDeleteCheck = oldestRouteAcceptable + oldSpan;

            // Removal waits until after the scan, because changing the list while enumerating it
            // would throw.
            foreach (var oldRoute in oldRoutes)
            {
                routes.Routes.Remove(oldRoute);
                DeleteRouteDetailFile(oldRoute.Id);
            }
        }

        private void DeleteRouteDetailFile(int routeId)
        {
            storage.Delete(GetRouteDetailKey(routeId));
            storage.Delete(GetRouteVirtualPartnerKey(routeId));
        }

        public void DeleteRoutesInfo()
        {
            storage.Delete(GetRoutesInfoKey());
        }

        /// <summary>
        /// Index key. Detail keys use the route id and partner keys add _vp, all in the same user's
        /// routes area.
        /// </summary>
        private string GetRoutesInfoKey()
        {
            return StorageManager.CreateUserKey(userId, "routes", "routes");
        }

        private string GetRouteDetailKey(int routeId)
        {
            return StorageManager.CreateUserKey(userId, "routes", $"{routeId}");
        }

        private string GetRouteVirtualPartnerKey(int routeId)
        {
            return StorageManager.CreateUserKey(userId, "routes", $"{routeId}_vp");
        }
    }
}
