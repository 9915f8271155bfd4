/*
 * Serializable extent options holding the trajectory, tile mode and band dilation that
 * TrajectoryTileProvider reads when building its tile set.
 */
using System;
using PeldaRia.Trajectories;
using Mapbox.Unity.Map;
using UnityEngine;
using UnityEngine.Serialization;
using PeldaRia.Logging;
using AiUnity.NLog.Core;

namespace PeldaRia.Map
{
	[Serializable]
	public class TrajectoryTileProviderOptions : ExtentOptions
	{
		private static NLogger log = SydenorLogger.GetLogger();

		public ITrajectory trajectory;
		public MapMode mode;
		public int dilation;
		public bool Colliders;
		public string MapStyle;
		public int CacheId;
		public string CachePath;

		public override void SetOptions(ExtentOptions extentOptions)
		{
			// Only trajectory, mode and dilation are copied. Any other options type is logged as
			// an error and leaves the fields unchanged.
			if (extentOptions is TrajectoryTileProviderOptions options)
			{
				this.trajectory = options.trajectory;
				this.mode = options.mode;
				this.dilation = options.dilation;
			}
			else
			{
				log.Error("ExtentOptions type mismatch : Using " + extentOptions.GetType() + " to set extent of type " + GetType());
			}
		}

		/// <summary>
		/// Sets the same three fields directly, with no type check.
		/// </summary>
		public void SetOptions(Trajectory trajectory, MapMode mode, int dilation)
		{
			this.trajectory = trajectory;
			this.mode = mode;
			this.dilation = dilation;
		}
	}
}
