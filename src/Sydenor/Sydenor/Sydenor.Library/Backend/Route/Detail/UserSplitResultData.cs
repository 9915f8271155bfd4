using Sydenor.Backend.Api;
using System;

namespace Sydenor.Backend.Route.Detail
{
    // Data about user results at one split
    public class UserSplitResultData
    {
        public int UserId;
        public int Position; // User position at this split, starting at 1
        public TimeSpan Time; // User time at this split; if the user didn't reach this split yet, it contains the remaining time
        public string UserName;
        public string UserAvatarUrl;
    }
}
