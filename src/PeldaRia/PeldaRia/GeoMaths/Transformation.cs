/*
 * Converts latitude/longitude in radians to and from Earth-centred Cartesian coordinates. Some
 * methods carry an explicit radius; the others use unit n-vectors, with z toward the north pole
 * and x at longitude 0.
 */
using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
 public static class Transformation
 {
  /// <summary>
  /// Sperical to cartesian coordinates
  /// </summary>
  /// <param name="latRad">Latitude.</param>
  /// <param name="lonRad">Longitude.</param>
  /// <param name="r">Radial distance from the origin</param>
  /// <param name="x">X.</param>
  /// <param name="y">Y.</param>
  /// <param name="z">Z.</param>
  public static void SphericalToCartesian(double latRad, double lonRad, double r, out double x, out double y, out double z)
  {
   double sinLat = Math.Sin(latRad);
   double cosLat = Math.Cos(latRad);
   double sinLon = Math.Sin(lonRad);
   double cosLon = Math.Cos(lonRad);
   
   x = r * cosLat * cosLon;
   y = r * cosLat * sinLon;
   z = r * sinLat;
  }

  public static void CartesianToSperical(double x, double y, double z, out double latRad, out double lonRad, out double r)
  {
   r = Math.Sqrt(x * x + y * y + z * z);
   // Clamping guards Asin against z/r landing just outside [−1, 1] from rounding.
   double sinLat = VTMath.Clamp(z / r, -1, 1);
   latRad = Math.Asin(sinLat);
   lonRad = Math.Atan2(y, x);
  }

  public static void SphericalToNVector(double latRad, double lonRad,
                                        out double x, out double y, out double z)
  {
   double sinLat = Math.Sin(latRad);
   double cosLat = Math.Cos(latRad);
   double sinLon = Math.Sin(lonRad);
   double cosLon = Math.Cos(lonRad);

   x = cosLat * cosLon;
   y = cosLat * sinLon;
   z = sinLat;
  }

  /// <summary>
  /// Only z is clamped. Atan2 depends on the ratio of y to x, so longitude is unaffected if x and y
  /// are not normalized.
  /// </summary>
  public static void NVectorToSpherical(double x, double y, double z, out double latRad, out double lonRad)
  {
   z = VTMath.Clamp(z, -1, 1);
   latRad = Math.Asin(z); 
   lonRad = Math.Atan2(y, x);
  }
 }
}
