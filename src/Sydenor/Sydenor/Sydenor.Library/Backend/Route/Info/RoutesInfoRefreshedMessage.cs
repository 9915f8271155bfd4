/*
 * Message carrying a category id and the refreshed routes for it. The get-only properties are
 * assigned once in the constructor, and the list is kept by reference as passed.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route.Info
{
    // Message sent when the list of routes was refreshed
    public class RoutesInfoRefreshedMessage
    {
        public int CategoryId { get; }

        public IReadOnlyList<RouteInfoData> RoutesInfo { get; }

        public RoutesInfoRefreshedMessage(int categoryId, IReadOnlyList<RouteInfoData> routesInfo)
        {
            this.CategoryId = categoryId;
            this.RoutesInfo = routesInfo;
        }
    }
}
