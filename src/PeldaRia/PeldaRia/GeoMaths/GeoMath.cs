using System;
using Mapbox.Utils;

namespace PeldaRia.GeoMaths
{
 public static class GeoMath
	{
		private const double DEG2RAD = Math.PI / 180.0;
		private const double RAD2DEG = 180.0 / Math.PI;

		public static readonly Ellipsoid Ellipsoid = Ellipsoid.WGS84;

		/// <summary>
		/// Returns the initial bearing (the direction from the first point to the seconds one) in degress.
		/// </summary>
		/// <returns>The bearing in degrees.</returns>
		/// <param name="lat1">Lat1.</param>
		/// <param name="lon1">Lon1.</param>
		/// <param name="lat2">Lat2.</param>
		/// <param name="lon2">Lon2.</param>
		public static double BearingTo(double lat1, double lon1, double lat2, double lon2)
		{
			double lat1Rad = DEG2RAD * lat1;
			double lon1Rad = DEG2RAD * lon1;
			double lat2Rad = DEG2RAD * lat2;
			double lon2Rad = DEG2RAD * lon2;
			double dLon = lon2Rad - lon1Rad;

			double y = Math.Sin(dLon) * Math.Cos(lat2Rad);
			double x = Math.Cos(lat1Rad) * Math.Sin(lat2Rad) - Math.Sin(lat1Rad) * Math.Cos(lat2Rad) * Math.Cos(dLon);
			// Atan2 gives -180 to 180 degrees, with 0 meaning north and 90 meaning east.
			double radiansBearing = Math.Atan2(y, x); // radians
			double degreesBearing = RAD2DEG * radiansBearing;
			return degreesBearing;
		}

		/// <summary>
		/// Maps -180..180 to 0..360, so -90 becomes 270. C# % keeps the sign, so inputs below -360
		/// stay negative: -400 gives -40.
		/// </summary>
		public static double ToBearing360(double bearing)
		{
			return (bearing + 360.0) % 360.0;
  }
  
  /// <summary>
  /// Normalises any angle to -180..180: 270 becomes -90, -30 stays -30 and 180 stays 180.
  /// </summary>
  public static double FromBearing360(double bearing360)
  {
   bearing360 = bearing360 % 360;

   if(bearing360 < 0) bearing360 += 360.0;
   
   if(bearing360 > 180.0) return bearing360 - 360.0;
   
   return bearing360;
		}
	}
}
