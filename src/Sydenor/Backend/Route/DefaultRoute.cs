/*
 * Builds a route summary for one built-in route from constants, without any stored or fetched
 * data.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Route
{
    public static class DefaultRoute
    {
        public const int RouteId = 25416;

        private const string RouteName = "AR - North Applegate";
        /// <summary>
        /// Built from AppConfig.CdnUrl on each read, so AppConfig.Load must have run before this is
        /// used.
        /// </summary>
        private static string VideoScreenUrl => AppConfig.CdnUrl + "/routes/18413/video/thumbnail_313x147.png";
        private const double RouteLength = 19452.546875;
        private const double VideoSize = 490560096;
        private const int RouteClimb = 194;

        /// <summary>
        /// Returns a new object on every call, so a caller can change it without affecting later
        /// calls.
        /// </summary>
        public static RouteInfoData GetDefaultRouteInfo()
        {
            return new RouteInfoData
                   {
                       Name = RouteName,
                       VideoScreen = VideoScreenUrl,
                       Length = RouteLength,
                       Upclimb = RouteClimb,
                       Id = RouteId
                   };
        }
    }
}
