/*
 * Stores and loads one user's challenge list as JSON under a per-user "challenges" key. Loading
 * returns an empty list when nothing is stored, so callers never get null.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Challenge
{
    public class ChallengeDao : BaseDao
    {
        private readonly int userId;

        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        public ChallengeDao(int userId) : base(null)
        {
            this.userId = userId;
        }
        
        public List<ChallengeData> LoadChallenges()
        {
            // A new empty list is built on each call, so callers may modify the result, unlike the
            // shared list in CategoryDao.
            return storage.LoadJson<List<ChallengeData>>(GetChallengesKey()) ?? new List<ChallengeData>(0);
        }

        public void SaveChallenges(IList<ChallengeData> challenges)
        {
            storage.SaveJson(GetChallengesKey(), challenges);
        }

        private string GetChallengesKey()
        {
            return StorageManager.CreateUserKey(userId, "challenges");
        }
    }
}
