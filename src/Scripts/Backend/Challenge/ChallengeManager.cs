/*
 * Serves a user's challenge list through CacheSyncOne, which gets the stored-list loader, the API
 * loader and a sync span of two hours, or one minute when AppConfig.AlwaysRefreshFromApi is set. A
 * successful API load is filtered, saved through ChallengeDao and published as
 * ChallengesRefreshedMessage. Register posts the sign-up and then marks the cache expired.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Challenge
{
    public class ChallengeManager : IChallengeManager
    {
        private readonly IEventAggregator messenger;
        private readonly ChallengeDao dao;
        private readonly int userId;

        // Sync
        private CacheSyncOne<IReadOnlyList<ChallengeData>> cacheSync;
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan SyncSpan = AppConfig.AlwaysRefreshFromApi
            ? DebugSyncSpan
            : TimeSpan.FromHours(2);

        public ChallengeManager(int userId)
        {
            this.userId = userId;

            this.messenger = IoC.Get<IEventAggregator>();
            this.dao = new ChallengeDao(userId);

            this.cacheSync = new CacheSyncOne<IReadOnlyList<ChallengeData>>(
                dao.LoadChallenges,
                GetChallengesFromApi,
                SyncSpan);
        }

        public IReadOnlyList<ChallengeData> GetChallenges()
        {
            return cacheSync.Get();
        }

        public Task<IReadOnlyList<ChallengeData>> GetFreshChallengesAsync()
        {
            return cacheSync.GetFreshAsync();
        }

        public async Task Register(int id)
        {
            ApiOperationChallengeRegister api = new ApiOperationChallengeRegister(id);
            
            // SetExpired runs only after the await completes without throwing, so a failed
            // registration leaves the cache as it was.
            await api.SendAsync(true);
            
            cacheSync.SetExpired();
        }
        
        #region Api requests

        private async Task<IReadOnlyList<ChallengeData>> GetChallengesFromApi()
        {
            ApiOperationChallengeList api = new ApiOperationChallengeList();
            
            // ConfigureAwait(false) lets the filter, save and publish below run off the calling
            // thread; PublishOnCurrentThread delivers on whichever thread that is.
            List<ChallengeData> res = await api.SendAsync(false).ConfigureAwait(false);
            if (res != null)
            {
                // Filtering runs before saving and publishing, so storage and subscribers never
                // see the removed entries.
                FilterChallenges(res);
                dao.SaveChallenges(res);
                
                messenger.PublishOnCurrentThread(new ChallengesRefreshedMessage(res));
            }
            return res;
        }

        #endregion
        
        private void FilterChallenges(List<ChallengeData> challenges)
        {
            // Drops finished challenges the user did not complete, while completed finished ones
            // stay.
            challenges.RemoveAll(c =>
            {
                return c.Status == ChallengeStatus.Finished && !c.IsCompleted;
            });
        }
    }
}
