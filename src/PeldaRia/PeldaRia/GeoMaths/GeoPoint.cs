/*
 * Holds a latitude/longitude pair in degrees, with x as latitude and y as longitude, plus an
 * elevation. It offers radian views of both angles.
 */
using System;
using Mapbox.Utils;

namespace PeldaRia.GeoMaths
{
	public class GeoPoint
	{
		private const double RAD2DEG = 180.0 / Math.PI;

		public Vector2d latLon;
		public double ele;
		public double lat { get { return latLon.x; } }
		public double lon { get { return latLon.y; } }
		public double latRad { get { return lat * LatLonUtils.DEG2RAD; } }
		public double lonRad { get { return lon * LatLonUtils.DEG2RAD; } }

		public GeoPoint ()
		{
		}

		public GeoPoint (Vector2d latLon, double ele)
		{
			this.latLon = latLon;
			this.ele = ele;
		}

		public GeoPoint (double lat, double lon, double ele)
		{
			this.latLon = new Vector2d (lat, lon);
			this.ele = ele;
		}

		/// <summary>
		/// Converts radian input to degrees, because latLon always stores degrees.
		/// </summary>
		public static GeoPoint CreateRad(double latRad, double lonRad, double ele)
		{
			return new GeoPoint(latRad * RAD2DEG, lonRad * RAD2DEG, ele);
		}
	}
}
