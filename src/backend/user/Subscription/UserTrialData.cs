/*
 * Serializable trial type and server-given remaining time, held inside UserSubscriptionData.
 */
namespace Sydenor.Backend.User.Subscription {

	[System.Serializable]
	public class UserTrialData {

		public UserTrialType Type;
		public int RemainingTime;
	}
}
