/*
 * Holds one route sample point, ordered along the route by Distance.
 */
namespace Sydenor.Backend.Route.Detail
{
	public struct RouteGeometryPointData
	{
		public double Latitude;

		public double Longitude;

		public double Distance;

		public float Altitude;
	}
}
