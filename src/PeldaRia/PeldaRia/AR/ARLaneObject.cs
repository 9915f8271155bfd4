/*
 * Places a lane object at the route's camera position for its frame. It is shifted sideways by its
 * lane and tilted by its lane-change rate.
 */
using UnityEngine;

namespace PeldaRia.AR
{
	public class ARLaneObject : ARObject
	{
		public float Lane { get; set; }
		public float LaneWidth { get; set; }
		public float Speed { get; set; }
  public float LaneChangeVector { get; set; }
  public float LaneCamera { get; set; }
  public bool FixedCameraLane { get; set; }

		public override void UpdateTransform()
		{
			Quaternion r = Route.GetTrajectoryOrientation(frame);
			Vector3 v = Route.GetCameraPosition(frame, true);
			float lh = route.LeftHanded ? -1 : 1;

			// The sideways shift is LaneWidth × (Lane + LaneCamera − 0.5·lh), mirrored by lh. For
			// example, right-handed with width 0.7, lane 1 and camera lane 2 gives 0.7 × 2.5 =
			// 1.75 to the left.
			transform.position = v
				+ r * (Vector3.left * LaneWidth * (Lane + LaneCamera - 0.5f * lh) * lh + PositionOffset);
			// Adds an x-axis tilt of twice LaneChangeVector degrees after the rotation offset.
			r = r * Quaternion.Euler(RotationOffset) * Quaternion.Euler(LaneChangeVector * 2, 0, 0);
   transform.rotation = r;
			transform.localScale = Scale;
		}
	}
}
