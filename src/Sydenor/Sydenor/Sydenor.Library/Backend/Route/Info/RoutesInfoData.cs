using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Info
{
    // Data about list of routes
    public class RoutesInfoData
    {
        // Routes in the list
        public List<RouteInfoData> Routes = new List<RouteInfoData>();

        // Mapping of routes indexes to routes ids
        public Dictionary<int, List<int>> Mapping = new Dictionary<int, List<int>>();

        // Time to check next time for routes in the list that aren't there anymore
        public DateTime NextDeleteCheck = DateTimeUtils.Now;
    }
}
