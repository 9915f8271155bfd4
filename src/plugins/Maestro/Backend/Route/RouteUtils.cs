/*
 * Provides lookups along route geometry and picks videos by quality. Geometry lists must be sorted
 * by ascending Distance, because IndexOfPointForDistance binary-searches them with
 * DistanceComparator and the altitude and slope lookups build on that index.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using PeldaRia.Maths;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route
{
	public static class RouteUtils
	{
		public static readonly GeometryDistanceComparator DistanceComparator = new GeometryDistanceComparator();

		public class GeometryDistanceComparator : IComparer<RouteGeometryPointData>
		{
			public int Compare(RouteGeometryPointData x, RouteGeometryPointData y)
				=> x.Distance.CompareTo(y.Distance);
		}

		/// <summary>
		/// Clamps to the end altitudes outside the route and interpolates linearly inside it. With
		/// points (0 m, 100) and (100 m, 110), distance 50 gives index 1, t = 0.5 and altitude 105.
		/// Needs at least one point.
		/// </summary>
		public static double GetAltitude(List<RouteGeometryPointData> geometry, double distance)
		{
			var i = IndexOfPointForDistance(geometry, distance);
			if (i == 0) //out of bounds
				return geometry[0].Altitude;
			if (i == geometry.Count)
				return geometry[geometry.Count - 1].Altitude;
			var t = VTMath.InverseLerp(geometry[i - 1].Distance, geometry[i].Distance, distance);
			return VTMath.Lerp(geometry[i - 1].Altitude, geometry[i].Altitude, t);
		}

		/// <summary>
		/// Before the start, the first segment's slope applies; past the end, the result is 0.
		/// Needs at least two points when the index is 0.
		/// </summary>
		public static double GetSlope(List<RouteGeometryPointData> geometry, double distance)
		{
			var i = IndexOfPointForDistance(geometry, distance);
			if (i == 0)
				return GetSlopeAtSegment(geometry, 0);
			if (i == geometry.Count)
				return 0;
			return GetSlopeAtSegment(geometry, i - 1);
		}

		/// <summary>
		/// Altitude change over distance between a point and the next, e.g. 100 to 110 over 100 m
		/// gives 0.1; points at the same distance give 0 rather than dividing by zero.
		/// </summary>
		public static double GetSlopeAtSegment(IReadOnlyList<RouteGeometryPointData> geometry, int index)
		{
			var p1 = geometry[index];
			var p2 = geometry[index + 1];
			var dd = p2.Distance - p1.Distance;
			if (Math.Abs(dd) < double.Epsilon)
				return 0;
			return (p2.Altitude - p1.Altitude) / dd;
		}

		/// <summary>
		/// NaN for an empty sequence; the input is enumerated twice.
		/// </summary>
		public static double MinAltitude(IEnumerable<RouteGeometryPointData> geometry)
		{
			if (!geometry.Any())
				return double.NaN;
			var min = double.MaxValue;
			foreach (var point in geometry)
			{
				if (point.Altitude < min)
					min = point.Altitude;
			}
			return min;
		}

		public static double MaxAltitude(IEnumerable<RouteGeometryPointData> geometry)
		{
			if (!geometry.Any())
				return double.NaN;
			var max = double.MinValue;
			foreach (var point in geometry)
			{
				if (point.Altitude > max)
					max = point.Altitude;
			}
			return max;
		}

		/// <summary>
		/// Returns the index of an exact distance match, or the insertion index from the complement
		/// of BinarySearch's negative result, e.g. between points 0 and 1 it returns 1.
		/// </summary>
		public static int IndexOfPointForDistance(List<RouteGeometryPointData> geometry, double distance)
		{
			var i = geometry.BinarySearch(
				new RouteGeometryPointData
				{
					Distance = distance
				},
				DistanceComparator);
			return i < 0 ? ~i : i;
		}

		public static RouteVideoData GetVideoForQuality(IEnumerable<RouteVideoData> videos, int quality)
		{
			if (videos == null) return null;

			// If any video is OFlow, only OFlow videos are considered; otherwise only the others.
			var isOFlow = videos.Any(v => v.IsOFlow);
			videos = videos.Where(v => v.IsOFlow == isOFlow);

			// Get the best video that has lower or equal quality (not higher)
			var item = videos.Where(v => v.Quality <= quality).OrderByDescending(q => q.Quality).FirstOrDefault();
			if (item != null)
				return item;

			// We have nothing with lower quality, get the lowest available
			item = videos.OrderBy(q => q.Quality).FirstOrDefault();
			return item;
		}

		public static RouteVideoData GetVideoForQuality(RouteInfoData route, int quality)
			=> GetVideoForQuality(route.Videos, quality);
	}
}
