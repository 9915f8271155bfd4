/*
 * Holds one row of split results, copied field by field from the backend record, so display code
 * can rewrite Position without touching the source list.
 */
using System;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResult
    {
        public int UserId;
        public int Position;
        public TimeSpan Time;
        public string UserName;
        public string UserAvatarUrl;

        public SplitResult() { }

        public SplitResult(UserSplitResultData data)
        {
            UserId = data.UserId;
            Position = data.Position;
            Time = data.Time;
            UserName = data.UserName;
            UserAvatarUrl = data.UserAvatarUrl;
        }
    }
}
