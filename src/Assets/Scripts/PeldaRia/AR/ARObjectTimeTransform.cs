/*
 * A keyframe holding distance and offsets at a video frame, used by ARObject for interpolation,
 * together with a serializable copy that stores the vectors as VectorData.
 */
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR
{
	public class ARObjectTimeTransform
	{
		public int Frame;
		public float Distance;
		public Vector3 PositionOffset;
		public Vector3 RotationOffset;
		public Vector3 Scale;
	}

	[System.Serializable]
	public class ARObjectTimeTransformData
	{
		public int Frame;
		public float Distance;
		public VectorData PositionOffset;
		public VectorData RotationOffset;
		public VectorData Scale;
	}
}
