/*
 * Serializable subscription state parsed from the server; UserSubscriptionHelper reduces the
 * remaining times by the time elapsed since LastServerUpdate.
 */
using System;

namespace Sydenor.Backend.User.Subscription {

	[Serializable]
	public class UserSubscriptionData {
		public UserSubscriptionType Type;
		public int RemainingTime;
		public bool DeviceAllowed = true;
		public bool IsOwner = true;

		public UserTrialData Trial = new UserTrialData();

		/// <summary>
		/// UserManager sets this on each server refresh; a value of zero or less means no elapsed
		/// time is deducted.
		/// </summary>
		public double LastServerUpdate;
	}
}
