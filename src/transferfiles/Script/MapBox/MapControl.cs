using System;
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using PeldaRia.Trajectories;
using UnityEngine;

namespace PeldaRia.Map
{
    /// <summary>
    /// The 3D map under a route: a Mapbox map centred on the route whose tiles the TrajectoryTileProvider takes from
    /// the route, a ground tile (with a collider when the options ask for them) for each of its tiles, and the
    /// world positions of the route's points on it. No terrain is loaded, so the ground is flat and ElevationError
    /// is set once the tiles are there.
    /// </summary>
    public class MapControl : MonoBehaviour
    {
        /// <summary>The highest zoom used; a lower one is taken when the route needs more tiles than MaxTiles a side.</summary>
        private const int MaxZoom = 16;
        /// <summary>
        /// The route's box must span fewer than this many tiles on each axis, so at most 2 × 2.
        /// Math.Abs is used on the size, so its sign does not matter.
        /// </summary>
        private const int MaxTiles = 3;

        private AbstractMap map;
        private TrajectoryTileProvider tileProvider;
        private readonly List<GameObject> tiles = new List<GameObject>();

        public ITrajectory Trajectory { get; private set; }

        public bool TilesLoaded { get; private set; }

        /// <summary>True when the terrain's elevation could not be loaded: the ground is flat.</summary>
        public bool ElevationError { get; private set; }

        public static MapControl Create()
        {
            var go = new GameObject("Map");
            go.AddComponent<AbstractMap>();
            go.AddComponent<TrajectoryTileProvider>();
            return go.AddComponent<MapControl>();
        }

        public void Initialize(TrajectoryTileProviderOptions options)
        {
            // A missing trajectory throws before any state of the map is touched.
            if (options?.trajectory == null)
                throw new ArgumentException("The options have no trajectory.", nameof(options));

            map = GetComponent<AbstractMap>();
            tileProvider = GetComponent<TrajectoryTileProvider>();
            Trajectory = options.trajectory;

            // Initialize can run again. The tiles of the last route are dropped first so that
            // GetMapYForPoint never sees them.
            foreach (var tile in tiles)
                Destroy(tile);
            tiles.Clear();
            TilesLoaded = false;

            var bounds = Trajectory.Bounds;
            // This is the middle of the bounds as (latitude, longitude). For example, S 45, N 46,
            // W 5, E 7 gives (45.5, 6).
            var centre = new Vector2d((bounds.South + bounds.North) / 2, (bounds.West + bounds.East) / 2);
            int zoom = MaxZoom;
            // The zoom falls from MaxZoom until the box fits. Zoom 1 is taken without checking the
            // size.
            while (zoom > 1)
            {
                var size = TrajectoryTileProvider.GetBoundingBoxTileSize(Trajectory, zoom);
                if (Math.Abs(size.x) < MaxTiles && Math.Abs(size.y) < MaxTiles)
                    break;
                zoom--;
            }

            // The provider is set up and given to the map before Initialize, so ActiveTiles, read
            // just after, are this route's.
            tileProvider.SetOptions(options);
            map.TileProvider = tileProvider;
            map.Initialize(centre, zoom);

            foreach (var id in map.ActiveTiles)
                tiles.Add(CreateTile(id, options.Colliders));

            TilesLoaded = true;
            ElevationError = true;
        }

        /// <summary>The world position of a latitude (x) / longitude (y) on the map's ground.</summary>
        public Vector3 GetWorldPosition(Vector2d latLon) => map.GeoToWorldPosition(latLon);

        /// <summary>The world position of the route's point at the index.</summary>
        public Vector3 GetWorldPositionAt(int index) => GetWorldPosition(Trajectory.GetLatLonAt(index));

        /// <summary>The height of the ground under (or over) the point; float.MinValue where there is no tile.</summary>
        public float GetMapYForPoint(Vector3 point)
        {
            // The first tile whose x/z bounds hold the point wins; on a shared edge, that is the
            // earlier tile. Tiles are flat, so max.y is the ground.
            foreach (var tile in tiles)
            {
                var renderer = tile.GetComponent<MeshRenderer>();
                if (renderer == null)
                    continue;
                var b = renderer.bounds;
                if (point.x >= b.min.x && point.x <= b.max.x && point.z >= b.min.z && point.z <= b.max.z)
                    return b.max.y;
            }

            return float.MinValue;
        }

        /// <summary>Meters of the ground per world unit at the map's centre and zoom (along x of the map's transform).</summary>
        public float GetZoomCoeficient()
        {
            // Mercator meters shrink by cos(latitude). At 60° that is 0.5; with a
            // WorldRelativeScale of 0.01 and a scale of 1, this gives 50 m per unit.
            double metersPerMercatorMeter = Math.Cos(map.CenterLatitudeLongitude.x * Math.PI / 180.0);
            return (float)(metersPerMercatorMeter / (map.WorldRelativeScale * transform.lossyScale.x));
        }

        /// <summary>A flat square over the tile, in the map's local space.</summary>
        private GameObject CreateTile(UnwrappedTileId id, bool collider)
        {
            // Tile X counts east from the west edge, −originShift, and Y counts south from the
            // north edge, +originShift.
            double size = Conversions.TileSizeMeters(id.Z);
            double originShift = Conversions.TileSizeMeters(0) / 2;
            double west = id.X * size - originShift;
            double north = originShift - id.Y * size;
            Vector2d centre = map.CenterMercator;
            float scale = map.WorldRelativeScale;
            // Corners are relative to the map's Mercator centre, scaled to world units. z0 is the
            // south edge.
            float x0 = (float)((west - centre.x) * scale), x1 = (float)((west + size - centre.x) * scale);
            float z0 = (float)((north - size - centre.y) * scale), z1 = (float)((north - centre.y) * scale);

            var mesh = new Mesh();
            // This winding makes the recalculated normals point up (+y).
            mesh.SetVertices(new List<Vector3> { new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, 0, z0) });
            mesh.SetIndices(new[] { 0, 1, 2, 0, 2, 3 }, MeshTopology.Triangles, 0);
            mesh.RecalculateNormals();

            var go = new GameObject("Tile " + id);
            go.layer = gameObject.layer;
            // worldPositionStays is false, so the vertices stay in the map's local space.
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            if (collider)
                go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }
    }
}
