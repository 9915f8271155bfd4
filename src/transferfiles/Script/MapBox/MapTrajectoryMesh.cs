/*
 * Builds a ribbon mesh that follows the map's trajectory and colors it by slope. Awake finds the
 * MapControl, and Start builds the mesh once. It keeps points about every 10 distance units and
 * puts four vertices around each kept point. Consecutive groups are joined into side and top
 * strips, then a MeshFilter and an unlit MeshRenderer using a slope gradient texture are attached.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using PeldaRia.UI.Controller;
using UnityEngine;
using PeldaRia.Map;

namespace PeldaRia.Map
{
    public class MapTrajectoryMesh : MonoBehaviourWithLog
    {
        /// <summary>
        /// Half the ribbon width and the drop of its lower edges, both divided by the map zoom
        /// coefficient. With a coefficient of 2, each side sits 0.25 from the path, 0.5 wide in
        /// all.
        /// </summary>
        private const float HorizontalOffset = 0.5f;

        public MapControl Map { get; private set; }
        public Bounds MapBounds { get; private set; }
        /// <summary>
        /// When true, the lower edges reach down to the bottom of the map colliders' bounds.
        /// Otherwise they hang one offset below the upper edges.
        /// </summary>
        public bool MeshElevation { get; set; } = false;

        private Mesh mesh;

        private void Awake()
        {
            // Searches the parent and all its descendants, so the map must sit beside this object
            // in the hierarchy.
            Map = transform.parent.GetComponentInChildren<MapControl>();
        }

        private void Start()
        {
            ReloadMesh();
        }

        private void ReloadMesh()
        {
            var colliders = Map.GetComponentsInChildren<MeshCollider>();
            // Union of every MeshCollider under the map. At least one collider must exist, because
            // the first one seeds the union.
            var bounds = colliders[0].bounds;
            foreach (var collider in colliders)
            {
                bounds.Encapsulate(collider.bounds);
            }
            MapBounds = bounds;

            ITrajectory trajectory = Map.Trajectory;
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var indices = new List<int>();

            Vector3 position = Map.GetWorldPositionAt(0);
            float height = Map.GetMapYForPoint(position);
            // A height of float.MinValue counts as no height found, and the trajectory's own y is
            // kept.
            if (height != float.MinValue)
                position.y = height;
            Vector3 direction = Map.GetWorldPositionAt(1) - position;
            direction.y = 0;
            Vector3 dirRight = Vector3.Normalize(Vector3.Cross(direction, Vector3.up)) * HorizontalOffset / Map.GetZoomCoeficient();
            position += dirRight;
            Vector3 positionLeft = position - dirRight * 2;
            // Each point adds four vertices in this order: lower dirRight edge, upper dirRight
            // edge, upper other edge, lower other edge. The triangle indices below depend on this
            // order.
            vertices.Add(MeshElevation ? new Vector3(position.x, bounds.min.y, position.z) : position + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
            vertices.Add(position);
            vertices.Add(positionLeft);
            vertices.Add(MeshElevation ? new Vector3(positionLeft.x, bounds.min.y, positionLeft.z) : positionLeft + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
            var color = new Vector2((float)((Trajectory)trajectory).GetSlopeAtSegment(0) / .1f, 0);
            uvs.AddRange(new[] { color, color, color, color });
            int firstValidIndex = 0;
            float lastValidValue = 0;
            for (int i = 1; i < trajectory.PointCount; i++)
            {
                var distance = (float)trajectory.GetDistanceAt(i);
                // Points closer than 10 distance units to the last kept point are skipped. The
                // final point is always kept, so the ribbon reaches the end.
                if (distance - lastValidValue < 10 && i != trajectory.PointCount - 1) continue;
                position = Map.GetWorldPositionAt(i);
                height = Map.GetMapYForPoint(position);
                if (height != float.MinValue)
                    position.y = height;
                direction = position - Map.GetWorldPositionAt(firstValidIndex);
                direction.y = 0;
                direction.Normalize();
                if (i < trajectory.PointCount - 1)
                {
                    Vector3 nextDir = Map.GetWorldPositionAt(i + 1) - position;
                    nextDir.y = 0;
                    nextDir.Normalize();
                    // At inner points the heading is the average of the incoming and outgoing
                    // directions, which splits the angle at a bend.
                    direction = Vector3.Lerp(direction, nextDir, 0.5f);
                }

                dirRight = Vector3.Normalize(Vector3.Cross(direction, Vector3.up)) * (HorizontalOffset / Map.GetZoomCoeficient());
                position += dirRight;
                positionLeft = position - dirRight * 2;
                vertices.Add(MeshElevation ? new Vector3(position.x, bounds.min.y, position.z) : position + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
                vertices.Add(position);
                vertices.Add(positionLeft);
                vertices.Add(MeshElevation ? new Vector3(positionLeft.x, bounds.min.y, positionLeft.z) : positionLeft + Vector3.down * (HorizontalOffset / Map.GetZoomCoeficient()));
                // Slope maps to u = clamp01((slope*5+1)/2). Slope 0 gives 0.5, 0.1 gives 0.75, and
                // -0.2 or below gives 0.
                color = new Vector2(Mathf.Clamp01((float)((((Trajectory)trajectory).GetSlopeAtSegment(i - 1) * 5d + 1d) / 2d)), 0);
                uvs.AddRange(new[] { color, color, color, color });
                // Count-8 to Count-5 are the previous group and Count-4 to Count-1 the new one.
                // The six triangles form the dirRight side, the top, then the other side, with no
                // bottom face.
                indices.Add(vertices.Count - 8);
                indices.Add(vertices.Count - 4);
                indices.Add(vertices.Count - 3);
                indices.Add(vertices.Count - 8);
                indices.Add(vertices.Count - 3);
                indices.Add(vertices.Count - 7);
                indices.Add(vertices.Count - 7);
                indices.Add(vertices.Count - 3);
                indices.Add(vertices.Count - 2);
                indices.Add(vertices.Count - 7);
                indices.Add(vertices.Count - 2);
                indices.Add(vertices.Count - 6);
                indices.Add(vertices.Count - 6);
                indices.Add(vertices.Count - 2);
                indices.Add(vertices.Count - 1);
                indices.Add(vertices.Count - 6);
                indices.Add(vertices.Count - 1);
                indices.Add(vertices.Count - 5);
                lastValidValue = distance;
                firstValidIndex = i;
            }

            mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            mesh.SetUVs(0, uvs);
            mesh.RecalculateTangents();
            mesh.RecalculateNormals();

            gameObject.AddComponent<MeshFilter>().mesh = mesh;
            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = new Material(Shader.Find("Unlit/Texture"))
            {
                mainTexture = Resources.Load<Texture2D>("Images/AltitudeChart/SlopeGradient"),
                color = Color.white
            };
        }
    }
}
