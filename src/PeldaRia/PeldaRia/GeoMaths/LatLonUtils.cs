using System;

namespace PeldaRia.GeoMaths
{
    /// <summary>Constants for latitude/longitude angles.</summary>
    public static class LatLonUtils
    {
        public const double DEG2RAD = Math.PI / 180.0;
    }
}
