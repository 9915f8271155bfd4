/*
 * Describes a geographic route addressed two ways: by point index or by distance along the route,
 * with length, climb and bounds as totals.
 */
using PeldaRia.GeoMaths;
using Mapbox.Utils;

namespace PeldaRia.Trajectories
{
    public interface ITrajectory
    {
        int PointCount { get; }
        double Length { get; }
        double Climb { get; }
        Vector2dBounds Bounds { get; }
        /// <summary>
        /// Converts a distance along the route to a point index; GetDistanceAt goes the other way.
        /// </summary>
        int GetIndex(double distance);
        double GetDistanceAt(int index);
        /// <summary>
        /// The indexer and GetPointAt both take a point index.
        /// </summary>
        GeoPoint this[int index] { get; }
        GeoPoint GetPoint(double distance);
        GeoPoint GetPointAt(int index);
        Vector2d GetLatLon(double distance);
        Vector2d GetLatLonAt(int index);
        double GetElevation(double distance);
        double GetElevationAt(int index);
        /// <summary>
        /// Takes a segment index rather than a point index, unlike the other *At methods.
        /// </summary>
        double GetBearingAt(int segment);
        double GetBearingSmooth(double distance);
    }
}
