using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
    // Data about one video point
    public class RouteVideoPointData
    {
        /// <summary>
        /// Example: Distance 1000 with VideoTime 120 ties 1000 m along the route to 2 minutes into
        /// the video.
        /// </summary>
        public double Distance; // Route position of the video point, in m
        public double VideoTime; // Video time of the video point, in secs
    }
}
