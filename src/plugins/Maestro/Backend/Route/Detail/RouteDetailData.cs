/*
 * Holds the full data for one route: the summary, record times, geometry, video sync points and
 * splits. Its Distance, Upclimb, Name, Version and LastRefreshed read through to RouteInfo, so
 * RouteInfo must be set before they are used.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Route.Detail
{
	public class RouteDetailData : AbsLiveData
	{
		public int Id;
		public double Distance => RouteInfo.Distance;
		public int Upclimb => RouteInfo.Upclimb;
		public string Name => RouteInfo.Name;
		public int Version => RouteInfo.Version;

		public DateTime LastRefreshed => RouteInfo.LastRefreshed;

		public TimeSpan Record;
		public TimeSpan UserRecord;

		public RouteInfoData RouteInfo;
		public List<RouteGeometryPointData> Geometry;

		public List<RouteVideoPointData> VideoPoints;

		/// <summary>
		/// Starts empty but is replaced by the parser's list when built by RouteDataFactory.
		/// </summary>
		public List<RouteDetailSplitData> Splits = new List<RouteDetailSplitData>();


		public class SplitPremiumRecord
		{
			public TimeSpan PremiumTime;
			public double Distance;

		}

		/// <summary>
		/// Pairs a video sync point with the matching geometry point.
		/// </summary>
		public class RouteVideoPoint
		{
			public RouteVideoPointData PointData;
			public RouteGeometryPointData RouteGeometry;
		}
	}
}
