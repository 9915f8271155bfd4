
/*
 * Message pairing a route id with the detail data refreshed for it. Both values are set only in
 * the constructor.
 */
namespace Sydenor.Backend.Route.Detail
{
    // Message sent when the route detail was refreshed
    public class RouteDetailRefreshedMessage
    {
        public int RouteId { get; private set; }

        public RouteDetailData RouteDetail { get; private set; }

        public RouteDetailRefreshedMessage(int routeId, RouteDetailData routeDetail)
        {
            this.RouteId = routeId;
            this.RouteDetail = routeDetail;
        }
    }
}
