/*
 * Decides from subscription data alone whether a user's access is limited, and why.
 * GetLimitedAccessType checks offline time, device permission, email verification, trial and paid
 * plan in that order, and the first match wins. GetLimitedAccessMessage turns the result into
 * user-facing text. Remaining trial and plan time are the server-supplied values minus the seconds
 * elapsed since LastServerUpdate.
 */
using Sydenor.Backend.Utils;
using System;

namespace Sydenor.Backend.User.Subscription {

	public static class UserSubscriptionHelper {
		/// <summary>
		/// This is compared against elapsed seconds, so the limit is 1,209,600.
		/// </summary>
		private static readonly TimeSpan MaximumOfflineTime = TimeSpan.FromDays(14);

		public static LimitedAccessType GetLimitedAccessType(UserSubscriptionData subscription) {
			// Checked first, so a stale record is reported as Offline even when its stored plan
			// looks valid; with LastServerUpdate unset the elapsed time is 0 and this never
			// triggers.
			if (GetOfflineTime(subscription) > MaximumOfflineTime.TotalSeconds) {
				return LimitedAccessType.Offline;
			}

			if (!subscription.DeviceAllowed) {
				return LimitedAccessType.DeviceNotAllowed;
			}
			// Must come before HasTrial, which returns true for VerifyEmail and would otherwise
			// grant access.
			if (subscription.Trial.Type == UserTrialType.VerifyEmail) {
				return LimitedAccessType.VerifyEmail;
			}
			if (HasTrial(subscription)) {
				return LimitedAccessType.None;
			}
			// With no active paid plan, isExpired true means a Standard or Premium plan ran out,
			// while false means type None, which is reported as TrialExpired.
			if (HasSubscription(subscription, out bool isExpired)) {
				return LimitedAccessType.None;
			} else if (isExpired) {
				return LimitedAccessType.SubscriptionExpired;
			} else {
				return LimitedAccessType.TrialExpired;
			}
		}

		public static string GetLimitedAccessMessage(LimitedAccessType limitedAccessType) {
			switch (limitedAccessType) {
				case LimitedAccessType.VerifyEmail:
					return "Please, verify your e-mail address to get 14 days of the free trial of Sydenor. Check your inbox for the Sydenor verification e-mail or resend the verification e-mail again.";
				case LimitedAccessType.TrialExpired:
				case LimitedAccessType.SubscriptionExpired:
					return "Sorry, you have no valid subscription or your subscription plan has expired. Buy / Renew any subscription plan to be able to ride routes";
				case LimitedAccessType.DeviceNotAllowed:
					return "The number of devices has exceeded the maximum. Manage your subscription and delete at least one device.";
				case LimitedAccessType.Offline:
					return "Your subscription status has not been verified. Please start the application while you are online.";
			}
			// Reached for None and for any value not listed above.
			return null;
		}

		public static bool HasTrial(UserSubscriptionData subscription) {
			return HasTrial(subscription, out bool expired);
		}

		public static bool HasTrial(UserSubscriptionData subscription, out bool expired) {
			var trial = subscription.Trial;

			// These trial types carry no time limit and are never expired.
			if (trial.Type == UserTrialType.FirstRide || trial.Type == UserTrialType.VerifyEmail) {
				expired = false;
				return true;
			}
			if (trial.Type == UserTrialType.Trial || trial.Type == UserTrialType.TrialDevice) {
				// Example: Trial.RemainingTime 3600 with 4000 seconds elapsed gives Max(0, -400) =
				// 0, so the trial counts as expired.
				expired = GetRemainingTrialTime(subscription) <= 0;
				return !expired;
			}
			expired = false;
			return false;
		}

		public static bool HasSubscription(UserSubscriptionData subscription) {
			return HasSubscription(subscription, out bool expired);
		}

		/// <summary>
		/// Only Standard and Premium can be active; any other type returns false with expired also
		/// false.
		/// </summary>
		public static bool HasSubscription(UserSubscriptionData subscription, out bool expired) {
			if (subscription.Type == UserSubscriptionType.Standard || subscription.Type == UserSubscriptionType.Premium) {
				expired = GetRemainingSubscriptionTime(subscription) <= 0;
				return !expired;
			} else {
				expired = false;
				return false;
			}
		}

		// Helpers

		private static double GetOfflineTime(UserSubscriptionData subscription) {
			return GetElapsedTimeSinceLastSubscritionUpdate(subscription);
		}

		private static double GetRemainingTrialTime(UserSubscriptionData subscription) {
			double online = GetElapsedTimeSinceLastSubscritionUpdate(subscription);
			return Math.Max(0, subscription.Trial.RemainingTime - online);
		}

		private static double GetRemainingSubscriptionTime(UserSubscriptionData subscription) {
			double online = GetElapsedTimeSinceLastSubscritionUpdate(subscription);
			return Math.Max(0, subscription.RemainingTime - online);
		}

		private static double GetElapsedTimeSinceLastSubscritionUpdate(UserSubscriptionData subscription) {
			// When no server update is recorded, no time counts as elapsed and the stored
			// remaining times are used as they are.
			if (subscription.LastServerUpdate <= 0) {
				return 0;
			}
			var now = DateTimeUtils.UnixTime;
			return now - subscription.LastServerUpdate;
		}
	}
}
