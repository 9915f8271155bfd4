using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
    // Data about results of all users at one split
    public class RouteSplitResultData
    {
        public double Distance; // Route position of the split, in m
        /// <summary>
        /// Holds one entry per user, each with that user's Position and Time at this split.
        /// </summary>
        public List<UserSplitResultData> UserResults;
    }
}
