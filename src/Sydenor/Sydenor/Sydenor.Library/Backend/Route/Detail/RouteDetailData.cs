/*
 * Serializable container for one route's detail. It groups the route's general info with point
 * lists along the route, split markers, and the overall and user record times.
 */
using Sydenor.Backend.Route.Info;
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route.Detail
{
    // Detailed data about specific route
    [Serializable]
    public class RouteDetailData : BaseData
    {
        public RouteInfoData RouteInfo;
        public List<RouteGeometryPointData> Geometry;
        public List<RouteVideoPointData> VideoPoints;
        public List<RouteDetailSplitData> Splits;
        public TimeSpan Record;
        public TimeSpan UserRecord;
    }
}
