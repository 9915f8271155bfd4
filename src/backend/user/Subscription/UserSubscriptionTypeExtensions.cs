/*
 * Display names for subscription types: None shows as Free and every other value uses its enum
 * name.
 */
namespace Sydenor.Backend.User.Subscription {
	public static class UserSubscriptionTypeExtensions {

		public static string ToHumanString(this UserSubscriptionType thiz) {
			return thiz == UserSubscriptionType.None ? "Free" : thiz.ToString();
		}
	}
}
