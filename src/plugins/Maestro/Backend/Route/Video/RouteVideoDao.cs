/*
 * Stores per-route video info as JSON in local storage under a "videos" key per route. Load checks
 * that the stored RouteId matches the requested id, and LoadAll enumerates the numeric sub-keys of
 * the videos key and loads each.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Video
{
	public class RouteVideoDao : BaseDao
	{
		static readonly NLogger log = SydenorLogger.GetLogger();

		public RouteVideoDao() : base(null)
		{
		}

		public RouteVideoInfo Load(int routeId)
		{
			var key = GetVideoInfoKey(routeId);
			var info = storage.LoadJson<RouteVideoInfo>(key);
			if (info == null)
				return null;
			// A stored record with another route id is logged and moved aside with MoveError, so
			// it is not returned again.
			if (info.RouteId != routeId)
			{
				log.Error($"Load: wrong video RouteId: {info.RouteId}, key: {key}");
				storage.MoveError(key);
				return null;
			}
			return info;
		}

		public List<RouteVideoInfo> LoadAll()
		{
			var key = GetVideosDirKey();
			var result = new List<RouteVideoInfo>();
			foreach (var subkey in storage.GetSubKeys(key, false))
			{
				int id;
				// Sub-keys that are not integers are skipped.
				if (int.TryParse(subkey, out id))
				{
					var info = Load(id);
					if (info != null)
						result.Add(info);
				}
			}
			return result;
		}

		public void Save(RouteVideoInfo videoInfo)
		{
			var key = GetVideoInfoKey(videoInfo.RouteId);
			storage.SaveJson(key, videoInfo);
		}

		/// <summary>
		/// Deletes everything under the route's key, which the info key extends with "info", so the
		/// info goes with it.
		/// </summary>
		public void Delete(int routeId)
		{
			var key = GetVideoDirKey(routeId);
			storage.DeleteAll(key);
		}

		public string GetVideoDirKey(int routeId) => StorageManager.CreateKey("videos", routeId);
		public string GetVideosDirKey() => StorageManager.CreateKey("videos");

		string GetVideoInfoKey(int routeId) => StorageManager.CreateKey("videos", routeId, "info");
	}
}
