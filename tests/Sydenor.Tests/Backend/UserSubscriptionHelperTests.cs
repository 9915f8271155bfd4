/*
 * Checks how UserSubscriptionHelper.GetLimitedAccessType turns subscription data into an access
 * limit. Subscription builds the data with LastServerUpdate set updatedAgo seconds before now, in
 * Unix seconds, so each test states how old the server data is. The cases cover a paid
 * subscription with time left, time used up by the elapsed seconds, a running trial and an ended
 * one, and the offline, device and e-mail limits.
 */
using System;
using Sydenor.Backend.User.Subscription;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class UserSubscriptionHelperTests
    {
        /// <summary>
        /// Seconds since the Unix epoch in UTC, the same scale as LastServerUpdate.
        /// </summary>
        private static double Now => (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        private static UserSubscriptionData Subscription(UserSubscriptionType type, int remaining, UserTrialType trial, int trialRemaining, double updatedAgo)
        {
            return new UserSubscriptionData {
                Type = type, RemainingTime = remaining, LastServerUpdate = Now - updatedAgo,
                Trial = new UserTrialData { Type = trial, RemainingTime = trialRemaining }
            };
        }

        [Fact]
        public void PaidSubscriptionWithTimeLeftGivesFullAccess()
        {
            // 3600 seconds left at an update 60 seconds ago still leaves 3540.
            var s = Subscription(UserSubscriptionType.Premium, 3600, UserTrialType.None, 0, 60);
            Assert.Equal(LimitedAccessType.None, UserSubscriptionHelper.GetLimitedAccessType(s));
        }

        [Fact]
        public void SubscriptionTimeIsCountedDownSinceTheLastServerUpdate()
        {
            // 3600 seconds remaining at an update 7200 seconds ago leaves 3600 − 7200 = −3600, so
            // the subscription counts as expired.
            var s = Subscription(UserSubscriptionType.Standard, 3600, UserTrialType.None, 0, 7200);
            Assert.Equal(LimitedAccessType.SubscriptionExpired, UserSubscriptionHelper.GetLimitedAccessType(s));
        }

        [Fact]
        public void RunningTrialGivesAccessAndUsedTrialExpires()
        {
            var running = Subscription(UserSubscriptionType.None, 0, UserTrialType.Trial, 3600, 60);
            // A trial with 30 seconds left at an update 60 seconds ago has run out, since 30 − 60
            // < 0.
            var used = Subscription(UserSubscriptionType.None, 0, UserTrialType.Trial, 30, 60);
            Assert.Equal(LimitedAccessType.None, UserSubscriptionHelper.GetLimitedAccessType(running));
            Assert.Equal(LimitedAccessType.TrialExpired, UserSubscriptionHelper.GetLimitedAccessType(used));
        }

        [Fact]
        public void OfflineTooLongAndDisallowedDeviceAndUnverifiedEmailAreLimited()
        {
            // The subscription time is int.MaxValue, yet data 15 days old gives Offline rather
            // than full access.
            var offline = Subscription(UserSubscriptionType.Premium, int.MaxValue, UserTrialType.None, 0, TimeSpan.FromDays(15).TotalSeconds);
            var device = Subscription(UserSubscriptionType.Premium, 3600, UserTrialType.None, 0, 60);
            device.DeviceAllowed = false;
            // No subscription plus a trial of type VerifyEmail gives the VerifyEmail limit.
            var email = Subscription(UserSubscriptionType.None, 0, UserTrialType.VerifyEmail, 0, 60);
            Assert.Equal(LimitedAccessType.Offline, UserSubscriptionHelper.GetLimitedAccessType(offline));
            Assert.Equal(LimitedAccessType.DeviceNotAllowed, UserSubscriptionHelper.GetLimitedAccessType(device));
            Assert.Equal(LimitedAccessType.VerifyEmail, UserSubscriptionHelper.GetLimitedAccessType(email));
        }
    }
}
