/*
 * Stores a track as a curve of points holding n-vector x, y, z and elevation, parameterized by
 * cumulative distance, and answers position, elevation, slope, climb and bearing queries by
 * distance or by point index. Load must run first, because it builds the curve, the lat/lon bounds
 * and the per-point climb totals that everything else reads. For distance queries, a GetIndex
 * result i places the distance between points i - 1 and i, while 0 and PointCount are treated as
 * before the start and past the end.
 */
using System;
using System.Collections.Generic;
using Mapbox.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using ITrajectory = PeldaRia.Trajectories.ITrajectory;

namespace PeldaRia.Trajectories
{
    public class Trajectory : ITrajectory
    {
        private const double RadiansToDegrees = 57.29577951308232;

        /// <summary>
        /// Coordinate 3 holds elevation, and the parameter of each point is its distance from the
        /// first point.
        /// </summary>
        private LinearSplineCurve trajectory;
        private Vector2dBounds bounds;
        /// <summary>
        /// Ascent summed from the start at each curve point, counting only rises.
        /// </summary>
        private List<double> climbs;

        public int PointCount => trajectory.Count;

        public double Length => trajectory.LastT;

        public Vector2dBounds Bounds => bounds;

        public double Climb => GetClimbAt(PointCount - 1);

        public int GetIndex(double distance)
        {
            return trajectory.Index(distance);
        }

        public double GetDistanceAt(int index)
        {
            return trajectory.TAt(index);
        }

        public GeoPoint this[int index] => GetPointAt(index);

        public GeoPoint GetPoint(double distance)
        {
            var point = trajectory.Point(distance);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            return GeoPoint.CreateRad(latRad, lonRad, point[3]);
        }

        public GeoPoint GetPointAt(int index)
        {
            var point = trajectory.PointAt(index);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            return GeoPoint.CreateRad(latRad, lonRad, point[3]);
        }

        public Vector2d GetLatLon(double distance)
        {
            GetLatLon(distance, out var lat, out var lon);
            return new Vector2d(lat, lon);
        }

        public void GetLatLon(double distance, out double lat, out double lon)
        {
            var point = trajectory.Point(distance);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            // Positions are stored as n-vectors, so each call converts back; these variants return
            // degrees, latitude first.
            lat = latRad * RadiansToDegrees;
            lon = lonRad * RadiansToDegrees;
        }

        public Vector2d GetLatLonAt(int index)
        {
            GetLatLonAt(index, out var lat, out var lon);
            return new Vector2d(lat, lon);
        }

        public void GetLatLonAt(int index, out double lat, out double lon)
        {
            var point = trajectory.PointAt(index);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            lat = latRad * RadiansToDegrees;
            lon = lonRad * RadiansToDegrees;
        }

        public double GetElevation(double distance)
        {
            return trajectory.Coord(distance, 3);
        }

        public double GetElevationAt(int index)
        {
            return trajectory.CoordAt(index, 3);
        }

        public double GetSlope(double distance)
        {
            var index = GetIndex(distance);

            // Before the start the first segment's slope is used, past the end the slope is 0, and
            // otherwise it is the slope of the segment holding the distance.
            if (index == 0) return GetSlopeAtSegment(0);
            if (index == PointCount) return 0;

            return GetSlopeAtSegment(index - 1);
        }

        /// <summary>
        /// Rise over run from point index to index + 1, e.g. 100 to 110 over 200 gives 0.05; a
        /// zero-length segment yields 0.
        /// </summary>
        public double GetSlopeAtSegment(int index)
        {
            var length = GetDistanceAt(index + 1) - GetDistanceAt(index);
            if (length > 0)
            {
                return (GetElevationAt(index + 1) - GetElevationAt(index)) / length;
            }

            return 0;
        }

        public double GetClimb(double distance)
        {
            int index = GetIndex(distance);

            // At the ends the first or last total is returned; inside, climb is interpolated
            // linearly by distance between the two surrounding points.
            if (index == 0) return climbs[0];
            if (index == PointCount) return climbs[climbs.Count - 1];

            var t1 = GetDistanceAt(index - 1);
            var c1 = climbs[index - 1];
            var t2 = GetDistanceAt(index);
            var c2 = climbs[index];

            return VTMath.Lerp(t1, c1, t2, c2, distance);
        }

        public double GetClimbAt(int index)
        {
            return climbs[index];
        }

        public double GetClimbBetween(double distance1, double distance2)
        {
            return Math.Abs(GetClimb(distance1) - GetClimb(distance2));
        }

        /// <summary>
        /// Bearing from point segment to point segment + 1, so segment must be below PointCount -
        /// 1.
        /// </summary>
        public double GetBearingAt(int segment)
        {
            var p1 = GetLatLonAt(segment);
            var p2 = GetLatLonAt(segment + 1);
            return GeoMath.BearingTo(p1.x, p1.y, p2.x, p2.y);
        }

        /// <summary>
        /// Blends the bearings of the two segments around distance, each taken as valid at its
        /// segment's midpoint; e.g. points at 0, 100 and 300 with bearings 10 and 40: at 150 the
        /// midpoints are 50 and 200, giving 10 + 30 × 100/150 = 30.
        /// </summary>
        public double GetBearingSmooth(double distance)
        {
            var index = GetIndexOfBearingCenterPoint(distance);

            // Before the first segment's midpoint or after the last one, the end bearing is
            // returned unblended, so at least two points are needed.
            if (index == 0)
            {
                return GetBearingAt(0);
            }

            if (index == PointCount - 1)
            {
                return GetBearingAt(PointCount - 2);
            }

            var t1 = GetDistanceAt(index - 1);
            var t2 = GetDistanceAt(index);
            var t3 = GetDistanceAt(index + 1);

            var da1 = VTMath.Lerp(t1, t2, 0.5);
            var da2 = VTMath.Lerp(t2, t3, 0.5);

            var bearing1 = GetBearingAt(index - 1);
            var bearing2 = GetBearingAt(index);

            // Bearings 180 or more apart are mapped with ToBearing360, interpolated and mapped
            // back, so the blend crosses the wrap point instead of sweeping the long way round.
            if (Math.Abs(bearing2 - bearing1) < 180)
            {
                return VTMath.Lerp(da1, bearing1, da2, bearing2, distance);
            }
            else
            {
                bearing1 = GeoMath.ToBearing360(bearing1);
                bearing2 = GeoMath.ToBearing360(bearing2);
                return GeoMath.FromBearing360(VTMath.Lerp(da1, bearing1, da2, bearing2, distance));
            }
        }

        /// <summary>
        /// Picks the point closest to distance along the track by splitting each segment at its
        /// midpoint: with points at 0, 100 and 300, distance 150 gives index 1 and 250 gives index
        /// 2.
        /// </summary>
        private int GetIndexOfBearingCenterPoint(double distance)
        {
            var i1 = GetIndex(distance);
            if (i1 == 0) return 0;
            if (i1 == PointCount) return PointCount - 1;

            var t1 = GetDistanceAt(i1 - 1);
            var t2 = GetDistanceAt(i1);

            var center = VTMath.Lerp(t1, t2, 0.5);

            if (distance > center) return i1;
            return i1 - 1;
        }

        /// <summary>
        /// Only coordinate 3 changes; distances, bounds and climb totals from Load stay as they
        /// were.
        /// </summary>
        public void SetElevation(IElevationProvider elevationProvider)
        {
            for (int i = 0; i < PointCount; i++)
            {
                var point = GetLatLonAt(i);
                var elevation = elevationProvider.GetElevation(point.x, point.y);
                trajectory.SetCoordAt(i, 3, elevation);
            }
        }

        /// <summary>
        /// Rebuilds all state, and the list must hold at least one point, since the first is read
        /// before the loop.
        /// </summary>
        public void Load(IList<GeoPoint> geoPoints)
        {
            if (geoPoints == null)
                throw new ArgumentNullException("geoPoints");

            trajectory = new LinearSplineCurve(4);
            bounds = new Vector2dBounds(geoPoints[0].latLon, geoPoints[0].latLon);
            climbs = new List<double>();
            // One sphere, built from the ellipsoid and the first point's latitude, measures every
            // segment's great-circle length.
            var sphere = new Sphere(GeoMath.Ellipsoid, geoPoints[0].latRad);

            for (int i = 0; i < geoPoints.Count; i++)
            {
                var point = geoPoints[i];
                Transformation.SphericalToNVector(point.latRad, point.lonRad, out var x, out var y, out var z);

                if (i == 0)
                {
                    trajectory.AddPoint(0, new[] {x, y, z, point.ele});
                    climbs.Add(0);
                }
                else
                {
                    var index = trajectory.Count - 1;
                    var pxyz = trajectory.PointAt(index);
                    var dist = GetDistanceAt(index);
                    var d = sphere.GetOrthodrome(pxyz[0], pxyz[1], pxyz[2], x, y, z);
                    // Points closer than 1 to the last kept point are dropped and add nothing to
                    // distance, bounds or climb.
                    if (d < 1) continue;
                    trajectory.AddPoint(dist + d, new[] {x, y, z, point.ele});
                    bounds.Extend(point.latLon);
                    // Rises are measured against the last kept point: elevations 100, 120, 110,
                    // 130 give climbs 0, 20, 20, 40.
                    climbs.Add(climbs[index] + Math.Max(0, point.ele - pxyz[3]));
                }
            }
        }
    }
}
