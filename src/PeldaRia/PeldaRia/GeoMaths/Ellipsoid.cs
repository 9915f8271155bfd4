/*
 * Models an ellipsoid by its semi-axes a and b, with WGS84 values as a preset. It derives
 * latitude-dependent radii of curvature, plus eccentricities and flattening, from those two axes.
 */
using System;

namespace PeldaRia.GeoMaths
{
 public struct Ellipsoid
 {
  public const double WGS84_A = 6378137.0; // semi-major axis in meters
  public const double WGS84_B = 6356752.314245; // semi-minor axis in meters
  private const double THREE_DIV_TWO = 1.5;
  public double a;
  public double b;

  public Ellipsoid(double a, double b)
  {
   this.a = a;
   this.b = b;
  }

  /// <summary>
  /// Prime vertical radius N = a²/√(a²cos²φ + b²sin²φ). It equals a at the equator and a²/b at the
  /// poles.
  /// </summary>
  public double GetVerticalRadiusOfCurvature(double latRad)
  {
   double p1 = Math.Sin(latRad);
   double p2 = Math.Cos(latRad);
   double p3 = a * p2;
   double p4 = b * p1;
   double p5 = p3 * p3;
   double p6 = p4 * p4;

   return (a * a) / Math.Sqrt(p5 + p6);
  }

  /// <summary>
  /// Meridian radius M = (ab)²/(a²cos²φ + b²sin²φ)^1.5. It equals b²/a at the equator and a²/b at
  /// the poles.
  /// </summary>
  public double GetMeridianRadiusOfCurvature(double latRad)
  {
   double p1 = Math.Sin(latRad);
   double p2 = Math.Cos(latRad);
   double p3 = a * p2;
   double p4 = b * p1;
   double p5 = p3 * p3;
   double p6 = p4 * p4;
   double p7 = a * b;
   double p8 = p7 * p7;

   return p8 / Math.Pow(p5 + p6, THREE_DIV_TWO);
  }

		/// <summary>
		/// a²b/(a²cos²φ + b²sin²φ) equals √(M·N), the geometric mean of the two radii above.
		/// </summary>
		public double GetAverageRadiusOfCurvature(double latRad)
		{
			double p1 = Math.Sin(latRad);
			double p2 = Math.Cos(latRad);
			double p3 = a * p2;
			double p4 = b * p1;
			double p5 = p3 * p3;
			double p6 = p4 * p4;

			return (a * a * b) / (p5 + p6);
		}

  public double GetFirstEccentricity()
  {
			return Math.Sqrt(GetFirstEccentricitySqr());
  }

  public double GetSecondEccentricity()
  {
			return Math.Sqrt(GetSecondEccentricitySqr());
		}

  public double GetFirstEccentricitySqr()
  {
			return 1.0 - (b * b) / (a * a);
  }

  public double GetSecondEccentricitySqr()
  {
			return (a * a) / (b * b) - 1.0;
		}

  public double GetFlattening()
  {
			return (a - b) / a;
  }

  /// <summary>
  /// When a equals b the divisor is zero, giving infinity.
  /// </summary>
  public double GetInverseFlattening()
  {
			return (a) / (a - b);
  }

  public static Ellipsoid WGS84
  {
   get { return new Ellipsoid(WGS84_A, WGS84_B); }
  }
 }
}
