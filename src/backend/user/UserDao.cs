/*
 * Persists users and their settings as JSON through the storage manager given to BaseDao, with one
 * key per record under a per-user directory key. Each load is checked against the requested id
 * before it is returned. GetAll finds users by scanning the numeric subkey names under the user
 * root.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.User {

	public class UserDao : BaseDao {
		private static NLogger log = SydenorLogger.GetLogger();

		public UserDao(IStorageManager storageManager = null) : base(storageManager) {
		}

		public UserData Load(int id) {
			var key = GetUserDataKey(id);
			var data = storage.LoadJson<UserData>(key);
			// A record that fails CheckId for the requested id is returned as null.
			return CheckId(data, id, key) ? data : null;
		}

		public void Save(UserData user) {
			if (user == null) {
				throw new ArgumentNullException(nameof(user));
			}
			storage.SaveJson(GetUserDataKey(user.Id), user);
		}

		public void Delete(int id) {
			// Removes everything under the user's directory key, which includes both the user
			// record and the settings record.
			storage.DeleteAll(GetUserDirKey(id));
		}

		public List<UserData> GetAll() {
			var parentDir = StorageManager.CreateUserKey();
			var output = new List<UserData>();
			foreach (var subKey in storage.GetSubKeys(parentDir, false)) {
				// Subkeys whose names are not integers are skipped, and so are ids whose record
				// fails to load.
				if (int.TryParse(subKey, out int id)) {
					var user = Load(id);
					if (user != null) {
						output.Add(user);
					}
				}
			}
			return output;
		}

		// Settings

		public UserSettingsData LoadSetings(int id, bool create = false) {
			var key = GetUserSettingsDataKey(id);
			var setings = storage.LoadJson<UserSettingsData>(key);
			if (!CheckId(setings, id, key)) {
				setings = null;
			}
			// With create set, a missing or mismatched record yields a new default object carrying
			// the id; that object is not saved here.
			if (setings == null && create) {
				setings = new UserSettingsData {
					Id = id,
				};
			}
			return setings;
		}

		public void SaveSettings(UserSettingsData settings) {
			if (settings == null) {
				throw new ArgumentNullException(nameof(settings));
			}
			storage.SaveJson(GetUserSettingsDataKey(settings.Id), settings);
		}

		// Helpers

		private string GetUserDirKey(int id) {
			return StorageManager.CreateUserKey(id);
		}

		private string GetUserDataKey(int id) {
			return StorageManager.CreateUserKey(id, "user");
		}

		private string GetUserSettingsDataKey(int id) {
			return StorageManager.CreateUserKey(id, "settings");
		}
	}
}
