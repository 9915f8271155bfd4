// Stand-in for the Mapbox Unity SDK's tile ids and geographic conversions (headless): the Web Mercator maths
// (EPSG:3857) from latitude/longitude to meters and to the slippy-map tile that holds a point at a zoom level.
using System;

namespace Mapbox.Map
{
    /// <summary>A tile at zoom Z, column X (west to east) and row Y (north to south); X may run past the
    /// antimeridian (unwrapped).</summary>
    public readonly partial struct UnwrappedTileId : IEquatable<UnwrappedTileId>
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public UnwrappedTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public bool Equals(UnwrappedTileId other) => Z == other.Z && X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is UnwrappedTileId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Z, X, Y);
        public static bool operator ==(UnwrappedTileId a, UnwrappedTileId b) => a.Equals(b);
        public static bool operator !=(UnwrappedTileId a, UnwrappedTileId b) => !a.Equals(b);
        public override string ToString() => $"{Z}/{X}/{Y}";
    }
}

namespace Mapbox.Unity.Utilities
{
    using Mapbox.Map;
    using Mapbox.Utils;

    public static partial class Conversions
    {
        /// <summary>The WGS84 equatorial radius that Web Mercator uses, in meters.</summary>
        const double EarthRadius = 6378137.0;
        /// <summary>The latitude where Web Mercator's square world ends.</summary>
        const double MaxLatitude = 85.0511287798066;
        const double OriginShift = Math.PI * EarthRadius;

        /// <summary>Web Mercator meters (x easting, y northing) of a latitude (x) / longitude (y).</summary>
        public static Vector2d LatLonToMeters(Vector2d latLon)
        {
            double lat = Math.Clamp(latLon.x, -MaxLatitude, MaxLatitude) * Math.PI / 180.0;
            return new Vector2d(latLon.y * OriginShift / 180.0, EarthRadius * Math.Log(Math.Tan(Math.PI / 4.0 + lat / 2.0)));
        }


        /// <summary>The width of a tile at a zoom level, in Web Mercator meters.</summary>
        public static double TileSizeMeters(int zoom) => 2.0 * OriginShift / Math.Pow(2.0, zoom);

        /// <summary>The tile that holds the point at the zoom level.</summary>
        public static UnwrappedTileId LatitudeLongitudeToTileId(double latitude, double longitude, int zoom)
        {
            Vector2d meters = LatLonToMeters(new Vector2d(latitude, longitude));
            double size = TileSizeMeters(zoom);
            int x = (int)Math.Floor((meters.x + OriginShift) / size);
            int y = (int)Math.Floor((OriginShift - meters.y) / size);
            int last = (1 << zoom) - 1;
            return new UnwrappedTileId(zoom, Math.Min(x, last), Math.Clamp(y, 0, last));
        }
    }
}
