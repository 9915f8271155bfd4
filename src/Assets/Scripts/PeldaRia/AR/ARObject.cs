/*
 * Places an augmented-reality object along a video route and works out how visible it is on each
 * frame. Its Distance along the route becomes a video frame whenever the route, sync or distance
 * changes, and UpdateTransform poses the object at that frame's camera pose plus its offsets.
 * Keyframes can drive Distance and the offsets during playback. Update combines the route's
 * visibility window, the manual override and the video's end into a VisibilityLevel that changes
 * at a limited rate, and ToObjectData turns the state into the serializable ARObjectData.
 */
using System.Linq;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Video;
using UnityEngine;

namespace PeldaRia.AR
{
	public class ARObject : MonoBehaviourWithLog
	{
		/// <summary>
		/// Layer given to each object and all its children; the controller's camera renders only
		/// this layer.
		/// </summary>
		public const int Layer = 9;
		public const float MaxDistanceVisibilityModels = 80f;
		public const float VisibilityHidingTime = 0.2f;
		public const float VisibilityHidingeRange = 0.5f;
		
		public Vector3 PositionOffset = Vector3.zero;
		public Vector3 RotationOffset = Vector3.zero;
		public Vector3 Scale = Vector3.one;

		public IVideoPlayer VideoPlayer { get; set; }

		public ARObjectType ObjectType { get; set; }
		public string CustomUrl { get; set; }
		public string ArName { get; set; }

		protected IVideoSync videoSync;
		protected ARRoute route;
		protected float frame;
		
		public ARObjectTimeTransform[] TimeTransforms;

		public ARRoute Route
		{
			get { return route; }
			set
			{
				if(route == value)
					return;

				route = value;
				SetFrame();
			}
		}

		public IVideoSync VideoSync
		{
			get { return videoSync; }
			set
			{
				if(videoSync == value)
					return;

				videoSync = value;
				SetFrame();
			}
		}

		/// <summary>
		/// Called from the Route, VideoSync and Distance setters, which ignore unchanged values;
		/// until both Route and VideoSync are set, frame keeps its previous value.
		/// </summary>
		private void SetFrame()
		{
			if(Route == null || VideoSync == null)
				return;

			frame = VideoSync.GetVideoFrameAtDistance(this.Distance);
		}

		public float Frame
		{
			get { return frame; }
		}

		private float distance;

		public float Distance
		{
			get { return distance; }
			set
			{
				if(distance == value)
					return;

				distance = value;
				SetFrame();
			}
		}

		public float VisibilityLevel { get; protected set; }
		/// <summary>
		/// A positive value is a visibility window in frames that replaces the route's, -1 makes
		/// Update fade the object out, and 0 uses the route's visibility.
		/// </summary>
		public float ManualVisibility { get; set; }

		private float lastVisibilityLevel;

		protected virtual void Awake()
		{
			VideoPlayer = Caliburn.Micro.IoC.Get<IVideoPlayer>();
		}

		/// <summary>
		/// Offsets are expressed in the trajectory's orientation at the object's own frame, so a
		/// PositionOffset of (0,0,5) lies 5 units along the trajectory's local z axis from the
		/// camera position.
		/// </summary>
		public virtual void UpdateTransform()
		{
			if(Route == null || VideoSync == null)
				return;

			var rot = Route.GetTrajectoryOrientation(frame);
			var camPos = Route.GetCameraPosition(frame, true);
			transform.rotation = rot * Quaternion.Euler(RotationOffset);
			transform.position = camPos + rot * PositionOffset;
			transform.localScale = Scale;
		}

		/// <summary>
		/// Cursor kept between calls, pointing at the keyframe after the current frame, so forward
		/// playback only moves it ahead.
		/// </summary>
		private int nextTimeDefIndex;

		/// <summary>
		/// Expects keyframes sorted by Frame. Example: keyframes at frames 0, 100 and 200 with
		/// currentFrame 150 move the cursor to 2, giving lerpFactor (150-100)/(200-100) = 0.5.
		/// Setting Distance here also recomputes frame through its setter.
		/// </summary>
		public void UpdateByTimeDefinitions(float currentFrame)
		{
			if(TimeTransforms == null || TimeTransforms.Length == 0)
				return;

			if(nextTimeDefIndex > TimeTransforms.Length - 1)
				nextTimeDefIndex = 0;

			// A previous keyframe later than currentFrame means playback jumped back, so the
			// search starts again from the first keyframe.
			if(nextTimeDefIndex > 0 && TimeTransforms[nextTimeDefIndex - 1].Frame > currentFrame)
				nextTimeDefIndex = 0;

			while(nextTimeDefIndex < TimeTransforms.Length - 1 && TimeTransforms[nextTimeDefIndex].Frame <= currentFrame)
				nextTimeDefIndex++;

			if(nextTimeDefIndex == 0)
			{
				Distance = TimeTransforms[0].Distance;
				PositionOffset = TimeTransforms[0].PositionOffset;
				Scale = TimeTransforms[0].Scale;
				RotationOffset = TimeTransforms[0].RotationOffset;
			}
			else
			{
				// Clamping keeps the last keyframe's values once currentFrame has passed it.
				var lerpFactor = Mathf.Clamp01((currentFrame - TimeTransforms[nextTimeDefIndex - 1].Frame) / (TimeTransforms[nextTimeDefIndex].Frame - TimeTransforms[nextTimeDefIndex - 1].Frame));
				Distance = Mathf.Lerp(TimeTransforms[nextTimeDefIndex - 1].Distance, TimeTransforms[nextTimeDefIndex].Distance, lerpFactor);
				PositionOffset = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].PositionOffset, TimeTransforms[nextTimeDefIndex].PositionOffset, lerpFactor);
				Scale = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].Scale, TimeTransforms[nextTimeDefIndex].Scale, lerpFactor);
				RotationOffset = Vector3.Lerp(TimeTransforms[nextTimeDefIndex - 1].RotationOffset, TimeTransforms[nextTimeDefIndex].RotationOffset, lerpFactor);
			}
		}

		/// <summary>
		/// Inverse of UpdateTransform: after the object has been moved directly, this stores its
		/// pose as offsets so that the next UpdateTransform reproduces it.
		/// </summary>
		public void UpdateOffsets()
		{
			if(Route == null || VideoSync == null)
				return;

			var rot = Quaternion.Inverse(Route.GetTrajectoryOrientation(frame));
			var camPos = Route.GetCameraPosition(frame, true);
			RotationOffset = (rot * transform.rotation).eulerAngles;
			PositionOffset = rot * (transform.position - camPos);
			Scale = transform.localScale;
		}

		protected virtual void Update()
		{
			if(Route == null || VideoSync == null)
				return;

			UpdateTransform();

			// Objects more than 30 frames behind playback are hidden at once.
			if(frame < VideoPlayer.CurrentFrame - 30)
			{
				VisibilityLevel = 0f;
			}
			else
			{
				var playerPosition = this.VideoSync.GetDistanceForVideoFrame(this.VideoPlayer.CurrentFrame - Route.VideoFrameOffset);
				var visibility = this.ManualVisibility > 0f ? this.ManualVisibility : Route.GetVisibility(this.VideoPlayer.CurrentFrame - Route.VideoFrameOffset);

				//clip visibility when approches the end of the video
				var endClip = float.MaxValue;
				var maxFrameInDistance = this.VideoSync.GetVideoFrameAtDistance(playerPosition + MaxDistanceVisibilityModels);
				// When the video ends within MaxDistanceVisibilityModels of the player, the window
				// is capped at the frames left up to that point plus 1.5 seconds of frames, for
				// example 45 frames at 30 fps.
				if(this.VideoSync.LastVideoFrame <= maxFrameInDistance)
					endClip = maxFrameInDistance - (this.VideoPlayer.CurrentFrame - Route.VideoFrameOffset) + 0.5f * this.VideoPlayer.FrameRate * 3f;

				visibility = Mathf.Min(endClip, visibility);

				//no visibility => always visible
				if(visibility <= 0)
				{
					VisibilityLevel = 1f;
				}
				//visible but hiding
				else if(ManualVisibility == -1)
				{
					// Clamping 0 into a band of 5 per second around the last level moves the level
					// toward 0, so fading out from fully visible takes at least 0.2 s.
					VisibilityLevel = Mathf.Clamp(0f, this.lastVisibilityLevel - Time.deltaTime * 5, this.lastVisibilityLevel + Time.deltaTime * 5);
				}
				else
				{
					// The level drops from 1 to 0 over the last half second of frames in the
					// window. Example: playback frame 1000 with offset 0, visibility 120 and 30
					// fps give 1105 and 1120, so an object at frame 1112.5 gets 0.5.
					var hidingBegin = this.VideoPlayer.CurrentFrame - Route.VideoFrameOffset + visibility - 0.5f*this.VideoPlayer.FrameRate;
					var hidingEnd = this.VideoPlayer.CurrentFrame - Route.VideoFrameOffset + visibility;

					var factor = 1f - Mathf.Clamp01((frame - hidingBegin) / (hidingEnd - hidingBegin));

					VisibilityLevel = Mathf.Clamp(factor, this.lastVisibilityLevel - Time.deltaTime * 5, this.lastVisibilityLevel + Time.deltaTime * 5);
				}
			}

			this.lastVisibilityLevel = VisibilityLevel;
		}

		/// <summary>
		/// Keyframes are sorted by Frame, which UpdateByTimeDefinitions relies on, and a null
		/// keyframe array stays null.
		/// </summary>
		public virtual ARObjectData ToObjectData()
		{
			return new ARObjectData
			{
				Distance = Distance,
				ObjectTypeId = (int)ObjectType,
				PositionOffset = new VectorData(PositionOffset),
				RotationOffset = new VectorData(RotationOffset),
				Scale = new VectorData(Scale),
				ManualVisibility = ManualVisibility,
				TimeData = TimeTransforms == null ? null : TimeTransforms.Select(x=>new ARObjectTimeTransformData
				{
					Distance = x.Distance,
					Frame = x.Frame,
					PositionOffset = new VectorData(x.PositionOffset),
					RotationOffset = new VectorData(x.RotationOffset),
					Scale = new VectorData(x.Scale)
				}).OrderBy(x=>x.Frame).ToArray(),
				CustomUrl = CustomUrl,
				ArName = this.ArName
			};
		}
	}

	[System.Serializable]
	public class ARObjectData
	{
		public int ObjectTypeId;
		public float Distance;
		public VectorData PositionOffset;
		public VectorData RotationOffset;
		public VectorData Scale;
		public float ManualVisibility;
		public ARObjectTimeTransformData[] TimeData;
		public string CustomUrl;
		public string ArName;
	}
}
