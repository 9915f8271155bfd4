/*
 * Owns the signed-in user's profile and settings, keeping an in-memory copy, the local store
 * (through UserDao) and the server in step. A CacheSyncOne wraps the cached user together with an
 * API fetch, and a refresh runs once the sync span expires, throttled by an ExpRetryCheck. On each
 * fetch the server's subscription always replaces the local one, while the profile goes to
 * whichever side has the higher LastUpdate, and newer local edits are pushed back to the server.
 * Changes are announced through the event aggregator.
 */
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils.Units;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Sydenor.Backend.User {

	public class UserManager : IUserManager, IRefreshable {
		private static readonly NLogger log = SydenorLogger.GetLogger();

		/// <summary>
		/// The resync interval is one minute when AppConfig.AlwaysRefreshFromApi is set, and two
		/// hours otherwise.
		/// </summary>
		private static readonly TimeSpan UserSyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(2);

		private readonly IEventAggregator messenger;

		private readonly UserDao userDao;

		private readonly int userId;

		/// <summary>
		/// Guards user and every read-compare-write on it, including those made by background fetch
		/// and push tasks.
		/// </summary>
		private readonly object userLock = new object();
		private UserData user;
		private CacheSyncOne<UserData> cacheSyncUser;
		private readonly ExpRetryCheck userRefreshCheck = new ExpRetryCheck(2, 7, false);

		private readonly object settingsLock = new object();
		private UserSettingsData settings;

		public UserManager(UserData user, bool isUserFresh) {
			this.user = user ?? throw new ArgumentNullException(nameof(user));
			this.messenger = IoC.Get<IEventAggregator>();
			this.userId = user.Id;
			this.userDao = IoC.Get<UserDao>();

			this.cacheSyncUser = new CacheSyncOne<UserData>(GetUserFromCache, GetUserFromApi, UserSyncSpan);
			// A user that was just obtained from the server skips the first API fetch.
			if (isUserFresh) {
				this.cacheSyncUser.SetFresh();
			}
		}

		public UserData GetUser() {
			return GetUserFromCache();
		}

		public void SaveUser(UserData user, bool noSync = false) {
			// LastUpdate is bumped first so this copy is newer than the server's; the next fetch
			// then keeps it and pushes it up.
			user.SetLastUpdateAsLocallyChanged();
			lock (userLock) {
				this.user = user;
				userDao.Save(user);
			}
			if (noSync) {
				cacheSyncUser.SetFresh();
			} else {
				// Expiring and then fetching starts a sync without awaiting it, whereas noSync
				// marks the cache fresh so no fetch follows.
				cacheSyncUser.SetExpired();
				cacheSyncUser.GetFreshAsync();
			}
			messenger.PublishOnUIThread(new UserDataChangedMessage(user));
		}

		public UserSettingsData GetSettings() {
			lock (settingsLock) {
				// Loaded lazily on first use. A missing record yields defaults, which are saved
				// only after a ChangeSettingsIf callback reports a change.
				if (settings == null) {
					settings = userDao.LoadSetings(userId, true);
				}

				// Runs on every call, so out-of-list values are corrected in memory even for
				// settings already loaded; the correction is not saved on its own.
				SanitizeUserSettingsData(settings);

				return settings;
			}
		}

		private void SanitizeUserSettingsData(UserSettingsData data) {
			string invalidValueWarningMsg = "Invalid {0} value in UserSettingData, using default";
			if (!UserSettingsData.UiScaleValues.Contains(data.UIScale)) {
				data.UIScale = UserSettingsData.DefaultUiScale;
				log.Warn(string.Format(invalidValueWarningMsg, nameof(data.UIScale)));
			}
			if (!UserSettingsData.RealityLevels.Contains(data.RealityLevel)) {
				data.RealityLevel = UserSettingsData.DefaultRealityLevel;
				log.Warn(string.Format(invalidValueWarningMsg, nameof(data.RealityLevel)));
			}
		}

		public void ChangeSettingsIf(Func<UserSettingsData, bool> changeSettingsFunc) {
			UserSettingsData settings;
			lock (settingsLock) {
				// GetSettings takes settingsLock again, but a C# lock is re-entrant on the same
				// thread, so this does not deadlock.
				settings = GetSettings();
				if (changeSettingsFunc.Invoke(settings)) {
					userDao.SaveSettings(settings);
				}
			}
			// Published even when the callback made no change.
			messenger.PublishOnUIThread(new UserSettingsChangedMessage(settings));
		}


		// IRefreshable

		async Task IRefreshable.RefreshAsync() {
			// Nothing happens until the sync span has passed and the retry check allows another
			// attempt.
			if (!cacheSyncUser.IsExpired()
				|| !userRefreshCheck.CheckRetry()
			) {
				return;
			}
			if (await cacheSyncUser.GetFreshAsync() != null) {
				// Only a successful fetch resets the retry state.
				userRefreshCheck.Reset();
			}
		}

		// Helpers

		private UserData GetUserFromCache() {
			lock (userLock) {
				return user;
			}
		}

		private async Task<UserData> GetUserFromApi() {
			var freshUser = await new ApiOperationGetUser().SendAsync().ConfigureAwait(false);
			if (freshUser == null) {
				return null;
			}
			// A server user with a different id is rejected rather than merged.
			if (freshUser.Id != userId) {
				log.Error($"Downloaded user has wrong logged user id: {userId}, downloaded id: {freshUser.Id}");
				return null;
			}
			bool shouldSendUpdate = false;
			lock (userLock) {
				// Stamping the current time restarts the offline and remaining-time clocks that
				// UserSubscriptionHelper uses.
				freshUser.Subscription.LastServerUpdate = DateTimeUtils.UnixTime;
				user.Subscription = freshUser.Subscription;

				messenger.PublishOnCurrentThread(new UserSubscriptionRefreshedMessage(freshUser.Subscription));

				// When the versions are equal, the in-memory user is returned at once. In that
				// case the new subscription is not saved to disk and no UserRefreshedMessage is
				// published.
				if (user.LastUpdate == freshUser.LastUpdate) {
					return user;
				} else if (user.LastUpdate > freshUser.LastUpdate) {
					shouldSendUpdate = true;
					freshUser = user;
				} else {
					user = freshUser;
				}
				userDao.Save(user);
			}
			if (shouldSendUpdate) {
				Task.Run(() => SendUserUpdate(freshUser));
			}
			if (log.IsDebugEnabled) {
				log.Debug("User refreshed.");
			}
			messenger.PublishOnCurrentThread(new UserRefreshedMessage(freshUser));
			return freshUser;
		}

		private async Task SendUserUpdate(UserData updateUser) {
			var version = await new ApiOperationPutUser(updateUser).SendAsync().ConfigureAwait(false);
			if (version <= 0) {
				return;
			}
			lock (userLock) {
				// If a local edit changed LastUpdate while the push was in flight, the method
				// stops here, so the server's number does not overwrite that newer version.
				if (user.LastUpdate != updateUser.LastUpdate) {
					return;
				}
				// Adopting the server's returned version makes the next fetch compare equal.
				user.LastUpdate = version;
				userDao.Save(user);
			}
		}
	}
}
