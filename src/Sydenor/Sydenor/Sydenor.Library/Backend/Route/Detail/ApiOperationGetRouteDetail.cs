using System.Collections.Generic;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Detail;
using System;

namespace Sydenor.Backend.Route.Detail
{
    // Api operation, get route detail data for the specified route id
    public class ApiOperationGetRouteDetail : ApiOperation<RouteDetailData>
    {
        private readonly int routeId;

        public ApiOperationGetRouteDetail(int routeId)
        {
            this.routeId = routeId;
        }

        protected override string Uri { get { return "/route/detail"; } }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The response goes to RouteDataFactory.ParseDetail, so changing this version can
            // change the layout that parser receives.
            p["v"] = "2"; // Indicates that we use version 2 of this call
            p["routeid"] = this.routeId.ToString();
        }

        protected override RouteDetailData ParseResultObject(IDictionary<string, object> json)
        {
            return RouteDataFactory.ParseDetail(json);
        }
    }
}
