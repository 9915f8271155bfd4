/*
 * Plain data for one point of route geometry: a position, its distance along the route and its
 * altitude.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
    // Data about one geometry point
    public class RouteGeometryPointData
    {
        public double Latitude;
        public double Longitude;
        public double Distance;
        public double Altitude;
    }
}
