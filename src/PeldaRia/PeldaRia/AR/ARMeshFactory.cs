/*
 * Builds a flat ribbon mesh along the route, using a left and right vertex pair lowered by
 * yOffset. Pairs are taken at the first frame, every frameDistance frames, and the last frame.
 * Each pair is stitched to the previous one with triangles. The mesh gets the keypoint material
 * and a collider sharing the same mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.AR
{
 public static class ARMeshFactory
 {
  /// <summary>
  /// Dropping samples with NaN or infinite coordinates keeps them out of the vertex buffer.
  /// </summary>
  private static bool IsValidVertex(Vector3 v)
  {
   if (float.IsNaN(v.x) || float.IsInfinity(v.x)) return false;
   if (float.IsNaN(v.y) || float.IsInfinity(v.y)) return false;
   if (float.IsNaN(v.z) || float.IsInfinity(v.z)) return false;
   return true;
  }
  
		public static GameObject CreateTrajectory(ARRoute route, int frameDistance, float lOffset, float rOffset, float yOffset)
		{
			List<int> indecies = new List<int>();
			List<Vector3> points = new List<Vector3>();

			// create first vertext
			Quaternion r = route.GetTrajectoryOrientation(0);
			Vector3 v = route.GetCameraPosition(0, true) - r * Vector3.up * yOffset;
			Vector3 p0 = v + r * Vector3.left * lOffset;
			Vector3 p1 = v - r * Vector3.left * rOffset;
			points.Add(p0);
			points.Add(p1);
			// These two seed indices shift the stream so each group of three spans two consecutive
			// pairs. With one loop pair the stream starts 1,0,3 | 0,2,3, and the loop's trailing
			// 3,2 wait for the next pair.
			indecies.Add(1);
			indecies.Add(0);

			// Interior samples use the camera rotation and GetCameraPosition(i, false), while the
			// two ends use the trajectory orientation and the true flag.
			for (int i = frameDistance; i < route.FrameCount; i += frameDistance)
			{
				r = route.GetCameraRotation(i);
				v = route.GetCameraPosition(i, false) - r * Vector3.up * yOffset;
				p0 = v + r * Vector3.left * lOffset;
				p1 = v - r * Vector3.left * rOffset;
				// Both edge vertices take the centre's height, so the ribbon stays level across
				// its width.
				p0.y = p1.y = v.y;
    
				// Skipped samples add nothing, so the −4 offset of the next valid pair links back
				// to the last valid pair.
				if (IsValidVertex(p0) && IsValidVertex(p1))
				{
					points.Add(p0);
					points.Add(p1);
    
					int p1Idx = points.Count - 1;
					int p0Idx = points.Count - 4;
					int p3Idx = points.Count - 2;
					int p4Idx = points.Count - 1;
    
					indecies.Add(p1Idx);
					indecies.Add(p0Idx);
					indecies.Add(p3Idx);
					indecies.Add(p4Idx);
					indecies.Add(p4Idx);
					indecies.Add(p3Idx);
				}
			}

			// create last vertex
			r = route.GetTrajectoryOrientation(route.FrameCount - 1);
			v = route.GetCameraPosition(route.FrameCount - 1, true) - r * Vector3.up * yOffset;
			p0 = v + r * Vector3.left * lOffset;
			p1 = v - r * Vector3.left * rOffset;
			p0.y = p1.y = v.y;
			points.Add(p0);
			points.Add(p1);
			int lastp1 = points.Count - 1;
			int lastp0 = points.Count - 4;
			int last3 = points.Count - 2;
			int last4 = points.Count - 1;
			// These four indices complete the pending triangle, keeping the total (2 + 6k + 4) a
			// multiple of three.
			indecies.Add(lastp1);
			indecies.Add(lastp0);
			indecies.Add(last3);
			indecies.Add(last4);

			// 32-bit indices let long routes exceed the 65535-vertex limit of 16-bit indices.
			Mesh mesh = new Mesh
			{
				vertices = points.ToArray(),
				indexFormat = IndexFormat.UInt32
			};
			mesh.SetIndices(indecies.ToArray(), MeshTopology.Triangles, 0);

			Material trajectoryMaterial = Resources.Load<Material>("Materials/KeyPointNormal");
			var go = new GameObject("ARtrajectoryMesh", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
			go.GetComponent<MeshRenderer>().material = trajectoryMaterial;
			go.GetComponent<MeshFilter>().sharedMesh = mesh;
			go.GetComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;

			return go;
  }
 }
}
