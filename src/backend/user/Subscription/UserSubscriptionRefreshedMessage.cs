/*
 * Message published by UserManager after each server fetch, carrying the subscription data that
 * replaced the local one.
 */
namespace Sydenor.Backend.User.Subscription {

	public class UserSubscriptionRefreshedMessage {
		public readonly UserSubscriptionData Subscription;

		public UserSubscriptionRefreshedMessage(UserSubscriptionData subscription) {
			Subscription = subscription;
		}
	}
}
