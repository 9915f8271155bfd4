// Stand-in for the Mapbox Unity SDK's Mapbox.Utils (headless): a latitude/longitude pair in doubles (x latitude,
// y longitude, as the callers read them) and a latitude/longitude box that grows to take in points.
using System;
using System.Globalization;

namespace Mapbox.Utils
{
    public partial struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", x, y);
    }

    /// <summary>A box of latitudes (x) and longitudes (y) between its south-west and north-east corners.</summary>
    public partial struct Vector2dBounds
    {
        public Vector2d SouthWest;
        public Vector2d NorthEast;

        public Vector2dBounds(Vector2d southWest, Vector2d northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public double South => SouthWest.x;
        public double West => SouthWest.y;
        public double North => NorthEast.x;
        public double East => NorthEast.y;

        /// <summary>Grows the box so that it holds the point.</summary>
        public void Extend(Vector2d point)
        {
            SouthWest = new Vector2d(Math.Min(SouthWest.x, point.x), Math.Min(SouthWest.y, point.y));
            NorthEast = new Vector2d(Math.Max(NorthEast.x, point.x), Math.Max(NorthEast.y, point.y));
        }
    }
}
