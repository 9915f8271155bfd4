/*
 * Reads and writes one user's activities as JSON in key/value storage, each under a user key built
 * from "activities" and the activity's LocalId. LoadAll walks the sub-keys under the activities
 * key and passes each through Load's checks; the storage object comes from BaseDao.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity
{
    public class ActivityDao : BaseDao
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        
        private readonly int userId;

        public ActivityDao(int userId) : base(null)
        {
            this.userId = userId;
        }

        public ActivityData Load(int localId)
        {
            var key = GetActivityKey(localId);
            var activity = storage.LoadJson<ActivityData>(key);
            if (activity == null)
            {
                return null;
            }

            if (activity.UserId != userId)
            {
                // A record belonging to another user is moved aside with MoveError and reported as
                // missing.
                log.Error($"Load: wrong UserId: {activity.UserId}, key: {key}");
                storage.MoveError(key);
                return null;
            }

            if (activity.LocalId != localId)
            {
                log.Error($"Load: wrong LocalId: {activity.LocalId}, key: {key}");
                // The key wins over the stored field; the correction exists only in memory until
                // the next Save.
                activity.LocalId = localId;
            }

            return activity;
        }
        
        public void Save(ActivityData activity)
        {
            if (activity.LocalId <= 0)
            {
                // A LocalId of 0 or below means unsaved: FindNewKey receives the key builder, and
                // its result is written into the caller's object as the new LocalId.
                activity.LocalId = storage.FindNewKey(GetActivityKey);
            }

            var key = GetActivityKey(activity.LocalId);
            storage.SaveJson(key, activity);
        }

        public List<ActivityData> LoadAll()
        {
            var key = GetActivitiesKey();
            var activities = new List<ActivityData>();
            foreach (var localIdStr in storage.GetSubKeys(key))
            {
                int localId;
                // Sub-keys that are not integers are skipped.
                if (!int.TryParse(localIdStr, out localId))
                {
                    continue;
                }

                var activity = Load(localId);
                if (activity != null)
                {
                    activities.Add(activity);
                }
            }

            return activities;
        }

        public void Delete(ActivityData activity)
        {
            var localId = activity.LocalId;
            if (localId <= 0)
            {
                // Without a positive LocalId there is no key, so nothing is deleted and only an
                // error is logged.
                log.Error("Cannot delete activity without LocalId");
                return;
            }

            storage.Delete(GetActivityKey(localId));
        }

        private string GetActivitiesKey()
        {
            return StorageManager.CreateUserKey(userId, "activities");
        }
        
        private string GetActivityKey(int localId)
        {
            return StorageManager.CreateUserKey(userId, "activities", localId);
        }
    }
}
