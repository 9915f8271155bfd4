using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
    // Data about one split in the route
    public class RouteDetailSplitData
    {
        public double Distance;
        public string Name;
    }
}
