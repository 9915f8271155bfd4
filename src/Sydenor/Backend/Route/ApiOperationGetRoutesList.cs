/*
 * Requests the route list, filtered by category, by name or by both, and turns the returned JSON
 * array into route summaries through RouteDataFactory.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRoutesList : ApiOperation<IReadOnlyList<RouteInfoData>>
    {
        private readonly RouteSearchFilter filter;

        public ApiOperationGetRoutesList(RouteSearchFilter filter)
        {
            this.filter = filter;
        }
        
        /// <summary>
        /// Shortcut for a filter that has only a category, so an id of 0 lists routes in every
        /// category.
        /// </summary>
        public ApiOperationGetRoutesList(int categoryId)
        {
            filter = new RouteSearchFilter
                     {
                         CategoryId = categoryId
                     };
        }

        protected override string Uri => "/route/list";
        
        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";
            // A category id of zero or below means no category filter, so the parameter is left
            // out of the request.
            if (filter.CategoryId > 0)
            {
                p["category"] = $"{filter.CategoryId}";
            }
            // A null or empty name leaves the name parameter out, so no name filter is applied.
            if (!string.IsNullOrEmpty(filter.Name))
            {
                p["name"] = filter.Name;
            }
        }

        protected override IReadOnlyList<RouteInfoData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseInfoList(json);
        }
    }
}
