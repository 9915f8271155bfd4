/*
 * Keeps one user's activities on the device until the server has imported them. An upload returns
 * an import id, which is saved with the Importing state and then polled; when the server reports
 * completion, the local copy is deleted on success or kept with the error. Each RefreshAsync call
 * does one step, and Init rebuilds the pending work from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Activity.AsyncState;
using Sydenor.Backend.Refreshing;
using PeldaRia.Logging;


namespace Sydenor.Backend.Activity
{
    public class ActivityManager : IActivityManager, IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private readonly ActivityDao dao;
        private readonly int userId;
        private readonly IEventAggregator messenger;
        private readonly ActivityImportQueue importQueue = new ActivityImportQueue();
        /// <summary>
        /// Pending polls keyed by LocalId, touched from continuations after ConfigureAwait(false),
        /// so every access outside InitImportChecks locks it.
        /// </summary>
        private readonly Dictionary<int, ApiAsyncStateCheck> importChecks = new Dictionary<int, ApiAsyncStateCheck>();
        
        public ActivityManager(int userId)
        {
            this.userId = userId;
            messenger = IoC.Get<IEventAggregator>();
            dao = new ActivityDao(userId);
        }

        public void Init()
        {
            InitImportChecks();
        }

        public IReadOnlyList<ActivityData> GetAllNotImported()
        {
            // Returns everything still in storage. Successful imports are deleted, so this holds
            // unsent, importing and failed activities.
            return dao.LoadAll();
        }

        public void Save(ActivityData activity)
        {
            // Stamping the user id keeps the record from being rejected by the user check in
            // ActivityDao.Load.
            activity.UserId = userId;
            dao.Save(activity);
        }

        public void StartImport(ActivityData activity)
        {
            // The upload task is not awaited: the call returns at once, and any exception stays on
            // the discarded task.
            ImportAsync(activity);
        }

        public Task<ActivityApiData> GetActivityFromApi(int id)
        {
            var operation = new ApiOperationGetActivity(id);
            return operation.SendAsync();
        }
        
        async Task IRefreshable.RefreshAsync()
        {
            // Uploads come first; only when no id is due does the call poll an import state.
            var localId = importQueue.CheckAndDequeue();
            if (localId >= 0)
            {
                await ImportAsync(localId);
                return;
            }

            KeyValuePair<int, ApiAsyncStateCheck> pair;
            lock (importChecks)
            {
                if (importChecks.Count <= 0)
                {
                    return;
                }

                // Picks the check with the fewest tries, so polling is spread over all pending
                // imports.
                pair = importChecks
                    .OrderBy(kv => kv.Value.NumTries)
                    .FirstOrDefault();
            }

            await CheckImportAsync(pair.Key, pair.Value);
        }

        private async Task ImportAsync(int localId)
        {
            var activity = dao.Load(localId);
            if (activity == null)
            {
                log.Error($"ImportAsync: cannot load activity: {localId}");
                return;
            }

            await ImportAsync(activity);
        }
        
        private async Task ImportAsync(ActivityData activity)
        {
            string id;
            try
            {
                // ConfigureAwait(false) lets the rest run off the calling context, which is why
                // the queue and importChecks are locked.
                id = await new ApiOperationImportActivity(activity).SendAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log.Error(ex,
                    $"Unable to complete ApiOperationImportActivity, routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}");
                // The exception is rethrown without re-enqueueing. The activity still has no
                // Import, so only Init on a later start queues it again.
                throw;
            }
            if (string.IsNullOrEmpty(id))
            {
                // An empty import id counts as a failed attempt: the activity goes back to the end
                // of the queue, and the retry check delays the next dequeue.
                importQueue.Enqueue(activity.LocalId);
                importQueue.SetFailed();
                return;
            }

            importQueue.ResetCheck();
            activity.Import = new ActivityImportData()
            {
                Id = id,
                State = ActivityImportState.Importing
            };
            // The import id is saved before polling starts, so after a restart Init finds the
            // Importing state and recreates the check.
            dao.Save(activity);
            messenger.PublishOnCurrentThread(new ActivityImportRefreshedMessage(activity.LocalId, 0, activity.Import));
            lock (importChecks)
            {
                importChecks[activity.LocalId] = new ApiAsyncStateCheck(activity.Import.Id, true);
            }
        }

        private async Task CheckImportAsync(int localId, ApiAsyncStateCheck check)
        {
            if (!check.CheckRetry())
            {
                return;
            }

            var operation = new ApiOperationGetAsyncState(check.Id);
            var importState = await operation.SendAsync(true).ConfigureAwait(false);
            if (importState == null)
            {
                // A null reply leaves the check in place for a later try.
                return;
            }
            // An answer without an id drops the poll for this run only. The stored activity keeps
            // its Importing state, so Init polls it again on the next start.
            if (string.IsNullOrEmpty(importState.Id))
            {
                lock (importChecks)
                {
                    importChecks.Remove(localId);
                }

                return;
            }
            if (!importState.Completed)
            {
                return;
            }
            lock (importChecks)
            {
                importChecks.Remove(localId);
            }
            
            var import = new ActivityImportData
            {
                Id = importState.Id,
                State = ActivityImportState.Success
            };
            if (importState.State == ApiAsyncState.Failed)
            {
                import.State = ActivityImportState.Error;
                import.Error = importState.StateDetail;
                log.Error($"Activity imported failed: {localId}, {import.Id}: {import.Error}");
            }

            // Listeners are told before the local record is loaded, so they get the result even if
            // the record is gone.
            messenger.PublishOnCurrentThread(new ActivityImportRefreshedMessage(localId, importState.ActivityId, import));
            
            var activity = dao.Load(localId);
            if (activity == null)
            {
                log.Error($"CheckImportAsync: cannot load activity: {localId}, {import.State}");
                return;
            }
            if (import.State == ActivityImportState.Success)
            {
                activity.Id = importState.ActivityId;
                log.Info($"activity successfully imported localId: {activity.LocalId}, {activity.StartTimeUtc}, activityId:{activity.Id}, activityImportId:{activity.Import.Id}");
                // On success, the server id is copied for the log and the local copy is deleted,
                // which removes it from GetAllNotImported.
                dao.Delete(activity);
            }
            else
            {
                // On failure, the error is stored. Init neither queues nor polls Error records, so
                // they stay until DeleteActivity.
                activity.Import = import;
                dao.Save(activity);
            }
        }

        public void DeleteActivity(ActivityData activity)
        {
            dao.Delete(activity);
        }

        private void InitImportChecks()
        {
            var allActivities = dao.LoadAll();
            foreach (var activity in allActivities)
            {
                // Startup sorts records by stored state: no Import is queued for upload, Importing
                // is polled, Success is deleted and Error is left alone.
                if (activity.Import == null)
                {
                    log.Info($"Init: enqueue activity for import: {activity.LocalId}, {activity.StartTimeUtc}");
                    importQueue.Enqueue(activity.LocalId);
                    continue;
                }

                if (activity.Import.State == ActivityImportState.Importing)
                {
                    importChecks[activity.LocalId] = new ApiAsyncStateCheck(activity.Import.Id, false);
                }
                else if (activity.Import.State == ActivityImportState.Success)
                {
                    log.Info($"Init: activity successfully imported localId: {activity.LocalId}, {activity.StartTimeUtc}, activityId:{activity.Id}, activityImportId:{activity.Import.Id}");
                    dao.Delete(activity);
                }
            }
        }
    }
}
