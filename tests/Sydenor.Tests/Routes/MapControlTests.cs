/*
 * Tests MapControl built over a three-point Trajectory near 50° N, 14° E in BoundingBox mode.
 * CreateMap loads the trajectory, creates the map and initialises it, and the tests assert on
 * tiles and positions immediately, with no wait in between. The Colliders option decides whether
 * ground meshes get MeshColliders.
 */
using System.Collections.Generic;
using Mapbox.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Map;
using PeldaRia.Trajectories;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>The route's 3D map on the Mapbox stand-in: its tiles, ground and the places of the route's points.</summary>
    public class MapControlTests
    {
        private static MapControl CreateMap(bool colliders = true)
        {
            var trajectory = new Trajectory();
            trajectory.Load(new List<GeoPoint>
            {
                new GeoPoint(50.000, 14.000, 200),
                new GeoPoint(50.005, 14.004, 230),
                new GeoPoint(50.010, 14.002, 220),
            });
            var map = MapControl.Create();
            map.Initialize(new TrajectoryTileProviderOptions { trajectory = trajectory, mode = MapMode.BoundingBox, Colliders = colliders });
            return map;
        }

        [Fact]
        public void Initialize_LaysGroundTilesUnderTheWholeRoute()
        {
            var map = CreateMap();

            Assert.True(map.TilesLoaded);
            Assert.NotEmpty(map.GetComponentsInChildren<MeshCollider>());
            for (int i = 0; i < map.Trajectory.PointCount; i++)
                Assert.Equal(0f, map.GetMapYForPoint(map.GetWorldPositionAt(i)));
            Assert.Equal(float.MinValue, map.GetMapYForPoint(map.GetWorldPosition(new Vector2d(51, 15))));
            Assert.Equal(0f, CreateMap(colliders: false).GetMapYForPoint(map.GetWorldPositionAt(0)));
        }

        [Fact]
        public void ZoomCoefficient_TurnsWorldUnitsIntoMetersOfTheGround()
        {
            var map = CreateMap();
            Vector3 a = map.GetWorldPosition(new Vector2d(50.000, 14.0));
            Vector3 b = map.GetWorldPosition(new Vector2d(50.001, 14.0));

            // 0.001° of latitude is about 111 m on the ground, so the scaled distance must fall
            // within 110 to 112.5.
            float meters = Vector3.Distance(a, b) * map.GetZoomCoeficient();

            Assert.InRange(meters, 110, 112.5);
        }
    }
}
