/*
 * Requests per-split results for one route, sending the route id and a formula flag. The JSON
 * array response is parsed through RouteDataFactory.ParseSplitResults into a read-only list.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Api.Factory;
using Sydenor.Backend.Route.Detail;
using System;

namespace Sydenor.Backend.Route.Detail
{
    // Api operation, get route split results
    public class ApiOperationGetRouteSplitResults : ApiOperation<IReadOnlyList<RouteSplitResultData>>
    {
        private readonly int routeId;
        private readonly bool currentFormula;

        public ApiOperationGetRouteSplitResults(int routeId, bool currentFormula)
        {
            this.routeId = routeId;
            this.currentFormula = currentFormula;
        }

        protected override string Uri { get { return "/route/splitresults"; } }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = this.routeId.ToString();
            // The bool is sent as "1" or "0". For example, constructing with currentFormula true
            // adds currentformulaonly=1 to the request parameters.
            p["currentformulaonly"] = this.currentFormula ? "1" : "0";
        }

        protected override IReadOnlyList<RouteSplitResultData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseSplitResults(json);
        }
    }
}
