/*
 * Turns decoded JSON objects from the route API into route data objects. Each public entry point
 * hands a list or dictionary to JsonConvertor, which applies the private per-element parsers. The
 * detail parser reuses the info parser on the same dictionary and adds geometry, video points and
 * splits. Invalid videos, non-split points of interest and unknown certifications are logged or
 * dropped as they are read. Only read-only access to the shared logger is involved.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Api;
using UnityEngine;

namespace Sydenor.Backend.Route
{
	public static class RouteDataFactory
	{
		/// <summary>
		/// Shared by the video and certification parsers to report input they reject.
		/// </summary>
		static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

		public static IReadOnlyList<RouteInfoData> ParseInfoList(IEnumerable<object> json)
			=> JsonConvertor.ParseList<RouteInfoData>(json, ParseInfo);

		/// <summary>
		/// Reads one route summary; LastRefreshed is stamped with the local time of parsing, not a
		/// value from the JSON.
		/// </summary>
		static RouteInfoData ParseInfo(IDictionary<string, object> json) => new RouteInfoData
		{
			Id = JsonConvertor.GetInt(json, "id"),
			LastRefreshed = DateTimeUtils.Now,
			Name = JsonConvertor.GetString(json, "name"),
			CountryCode = JsonConvertor.GetString(json, "countrycode"),
			VideoScreen = JsonConvertor.GetString(json, "videoscreen"),
			Profile = JsonConvertor.GetString(json, "profile"),
			Version = JsonConvertor.GetInt(json, "version"),
			Certification = ParseCertification(JsonConvertor.GetString(json, "certification")),
			Rating = JsonConvertor.GetInt(json, "rating"),
			Length = JsonConvertor.GetFloat(json, "length"),
			Upclimb = JsonConvertor.GetInt(json, "upclimb"),
			MaxSlope = JsonConvertor.GetFloat(json, "maxslope"),
			AvgSlope = JsonConvertor.GetFloat(json, "avgslope"),
			ARFileUrl = JsonConvertor.GetString(json, "arfileurl"),
			IsFavourite = JsonConvertor.GetBool(json, "favourite"),
			Videos = JsonConvertor.ParseList(
				JsonConvertor.GetJsonArray(json, "videoset"),
				ParseVideo)
		};

		/// <summary>
		/// Returns null when quality or size is zero or negative, or the URL is null or empty,
		/// after logging the rejected values; e.g. quality 720 with size 0 is rejected.
		/// </summary>
		static RouteVideoData ParseVideo(IDictionary<string, object> json)
		{
			var result = new RouteVideoData
			{
				IsOFlow = JsonConvertor.GetBool(json, "isoflow"),
				Quality = JsonConvertor.GetInt(json, "quality"),
				Url = JsonConvertor.GetString(json, "url"),
				Size = JsonConvertor.GetLong(json, "size"),
			};

			if (result.Quality <= 0 || result.Size <= 0 || string.IsNullOrEmpty(result.Url))
			{
				log.Error($"Wrong route video: {(result.IsOFlow ? "AR " : "")}{result.Quality} {result.Url} {result.Size}");
				return null;
			}

			return result;
		}

		/// <summary>
		/// A null dictionary gives null. Otherwise RouteInfo is parsed from the same dictionary, so
		/// fields such as id are read once for the info and again for the detail.
		/// </summary>
		public static RouteDetailData ParseDetail(IDictionary<string, object> json)
			=> json == null ? null : (new RouteDetailData
			{
				RouteInfo = ParseInfo(json),
				Id = JsonConvertor.GetInt(json, "id"),
				Record = TimeSpan.FromMilliseconds(JsonConvertor.GetLong(json, "record")),
				UserRecord = TimeSpan.FromMilliseconds(JsonConvertor.GetLong(json, "userrecord")),
				Geometry = JsonConvertor.ParseList(
					JsonConvertor.GetJsonArray(json, "geometry"),
					ParseGeometryPoint),
				VideoPoints = JsonConvertor.ParseList(
					JsonConvertor.GetJsonArray(json, "videopoints"),
					ParseVideoPoint),
				Splits = JsonConvertor.ParseList(
					JsonConvertor.GetJsonArray(json, "pois"),
					ParseSplit),
			});

		internal static RouteGeometryPointData ParseGeometryPoint(IDictionary<string, object> json)
			=> new RouteGeometryPointData
			{
				Latitude = JsonConvertor.GetDouble(json, "latitude"),
				Longitude = JsonConvertor.GetDouble(json, "longitude"),
				Distance = JsonConvertor.GetFloat(json, "distance"),
				Altitude = JsonConvertor.GetFloat(json, "altitude")
			};

		static RouteVideoPointData ParseVideoPoint(IDictionary<string, object> json)
			=> new RouteVideoPointData
			{
				Distance = JsonConvertor.GetDouble(json, "distance"),
				VideoTime = JsonConvertor.GetDouble(json, "videotime")
			};

		/// <summary>
		/// Yields null unless "issplit" is true, so only split entries produce split data.
		/// </summary>
		static RouteDetailSplitData ParseSplit(IDictionary<string, object> json)
			=> JsonConvertor.GetBool(json, "issplit")
			? (new RouteDetailSplitData
			{
				Distance = JsonConvertor.GetDouble(json, "distance"),
				Name = JsonConvertor.GetString(json, "name"),
			})
			: (RouteDetailSplitData)null;

		/// <summary>
		/// Case-insensitive enum parse; a null or unrecognised string is logged and falls back to
		/// New instead of throwing.
		/// </summary>
		static RouteCertification ParseCertification(string str)
		{
			RouteCertification certification;
			if (Enum.TryParse(str, true, out certification))
				return certification;
			else
			{
				log.Error("Cannot parse certification: " + str);
				return RouteCertification.New;
			}
		}

		public static IReadOnlyList<RouteSplitResultData> ParseSplitResults(IEnumerable<object> json)
			=> JsonConvertor.ParseList(json, ParseSplitResult);

		/// <summary>
		/// One entry per split distance, each carrying its own list of per-user results.
		/// </summary>
		static RouteSplitResultData ParseSplitResult(IDictionary<string, object> json)
		{
			var results = JsonConvertor.GetJsonArray(json, "results");

			return (new RouteSplitResultData
			{
				Distance = JsonConvertor.GetDouble(json, "distance"),
				UserResults = JsonConvertor.ParseList(results, ParseUserResult),
			});
		}

		/// <summary>
		/// Time is read as an int of milliseconds, e.g. 65000 becomes 1 minute 5 seconds.
		/// </summary>
		static UserSplitResultData ParseUserResult(IDictionary<string, object> json) => new UserSplitResultData
		{
			UserId = JsonConvertor.GetInt(json, "userid"),
			Position = JsonConvertor.GetInt(json, "position"),
			Time = TimeSpan.FromMilliseconds(JsonConvertor.GetInt(json, "time")),
			UserName = JsonConvertor.GetString(json, "username"),
			UserAvatarUrl = JsonConvertor.GetString(json, "avatar"),
		};
	}
}
