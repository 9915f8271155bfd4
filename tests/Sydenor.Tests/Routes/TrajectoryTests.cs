/*
 * Tests Trajectory measurement and interpolation on four points along the 14° E meridian,
 * elevations 200, 210, 300 and 205 m. Load builds that trajectory, and each test checks values
 * derived from it after the near-duplicate third point is dropped. SlopeNorthwards is an elevation
 * provider whose elevation rises with latitude, used to check that SetElevation overwrites each
 * kept point.
 */
using System;
using System.Collections.Generic;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>A route's trajectory (distances, elevations, slopes and climbs along its points).</summary>
    public class TrajectoryTests
    {
        // Three points northwards along a meridian, about 111 m apart, and one less than a meter after the second.
        private static Trajectory Load()
        {
            var trajectory = new Trajectory();
            trajectory.Load(new List<GeoPoint>
            {
                new GeoPoint(50.000, 14.0, 200),
                new GeoPoint(50.001, 14.0, 210),
                new GeoPoint(50.001000001, 14.0, 300),
                new GeoPoint(50.002, 14.0, 205),
            });
            return trajectory;
        }

        [Fact]
        public void Load_MeasuresTheRoute_LeavingOutPointsCloserThanAMeter()
        {
            var trajectory = Load();

            // The 300 m point lies under a meter from the second and is dropped, leaving 3 points
            // about 111 m apart. Climb counts only rises: 200 → 210 adds 10, and 210 → 205 adds
            // nothing.
            Assert.Equal(3, trajectory.PointCount);
            Assert.InRange(trajectory.Length, 221, 224);
            Assert.InRange(trajectory.GetDistanceAt(1), 110, 112);
            Assert.Equal(10, trajectory.Climb, 6);
        }

        [Fact]
        public void ValuesBetweenPoints_AreInterpolated_AndHoldTheEndsOutsideTheRoute()
        {
            var trajectory = Load();
            double half = trajectory.GetDistanceAt(1) / 2;

            // Halfway along the first segment, elevation is midway between 200 and 210, and
            // latitude is midway at 50.0005.
            Assert.Equal(205, trajectory.GetElevation(half), 6);
            Assert.Equal(50.0005, trajectory.GetLatLon(half).x, 5);
            // Before the start the first elevation (200) is held, and past the end the last (205).
            // The slope there is 0.
            Assert.Equal(200, trajectory.GetElevation(-50), 6);
            Assert.Equal(205, trajectory.GetElevation(trajectory.Length + 50), 6);
            Assert.Equal(10 / trajectory.GetDistanceAt(1), trajectory.GetSlope(half), 6);
            Assert.Equal(0, trajectory.GetSlope(trajectory.Length + 50));
            // Half of the first segment's 10 m rise.
            Assert.Equal(5, trajectory.GetClimb(half), 6);
            Assert.Equal(10, trajectory.GetClimbBetween(0, trajectory.Length), 6);
        }

        [Fact]
        public void SetElevation_TakesEachPointsElevationFromTheProvider()
        {
            var trajectory = Load();

            trajectory.SetElevation(new SlopeNorthwards());

            Assert.Equal(500, trajectory.GetElevationAt(0), 3);
            Assert.Equal(520, trajectory.GetElevationAt(2), 3);
        }

        private sealed class SlopeNorthwards : IElevationProvider
        {
            /// <summary>
            /// Traced: point 0 at latitude 50 gives 500. Kept point 2 at 50.002 gives 520, which
            /// confirms index 2 is the original fourth point.
            /// </summary>
            public double GetElevation(double latitude, double longitude) => 500 + (latitude - 50) * 10000;
        }
    }
}
