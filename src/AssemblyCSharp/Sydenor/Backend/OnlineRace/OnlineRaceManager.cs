/*
 * Caches the online race list fetched through API operations and keeps the user's registrations in
 * that cache current. Register and Unregister call the API first and then adjust RacerIds on the
 * cached race. It also runs a single NTP synchronization at a time. On success it stores the
 * offset with matching clock readings, so ServerTimeUtc can later be worked out from elapsed Clock
 * time. Synchronization raises ServerTimeSynchronizationFinished, and on success it also publishes
 * ServerTimeSynchronizedMessage through the event aggregator.
 */
using Caliburn.Micro;
using MPCommon;
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sydenor.Backend.OnlineRace
{
    public class OnlineRaceManager : IOnlineRaceManager, IDisposable
    {
        /// <summary>
        /// This is the id that Register and Unregister add to and remove from a cached race's
        /// RacerIds.
        /// </summary>
        private readonly int userId;
        /// <summary>
        /// Null until the first successful refresh; while it is null, GetOnlineRace and OnlineRaces
        /// return null.
        /// </summary>
        private List<OnlineRaceData> onlineRaces;

        public DateTime LastRefreshed { get; private set; } = DateTime.MinValue;

        public OnlineRaceManager(int userId)
        {
            this.userId = userId;
            messenger = IoC.Get<IEventAggregator>();
        }

        #region SynchronizerFields
        private NtpSynchronizer ntpSynchronizer;
        private TimeSpan serverTimeOffset;
        private DateTime synchronizationDateTimeUtc;
        private TimeSpan synchronizationClockTime;
        #endregion

        public event EventHandler<bool> ServerTimeSynchronizationFinished;
        #region PublicProperties
        public IReadOnlyList<OnlineRaceData> OnlineRaces => onlineRaces;
        public bool ServerTimeSynchronizing => ntpSynchronizer != null;
        public bool ServerTimeSynchronized { get; private set; }
        public DateTime ServerTimeUtc
        {
            get
            {
                // Adds the elapsed Clock time since synchronization and the NTP offset to the UTC
                // time captured at synchronization. Example: synchronized at UTC time t with an
                // offset of 1.5 s, then 10 s of Clock later, the result is t + 11.5 s. Before
                // synchronization it is plain local UTC.
                if (ServerTimeSynchronized)
                {
                    var clockDiff = PeldaRia.Utils.Clocks.Clock.Now - synchronizationClockTime;
                    return synchronizationDateTimeUtc + clockDiff + serverTimeOffset;
                }
                else
                {
                    return DateTime.UtcNow;
                }
            }
        }
        #endregion

        private readonly IEventAggregator messenger;

        #region Methods
        public OnlineRaceData GetOnlineRace(int id)
        {
            return onlineRaces?.Find(x => x.Id == id);
        }

        public async Task<bool> RefreshOnlineRacesFromApi()
        {
            // On ApiException the earlier list and LastRefreshed are kept and false is returned;
            // other exceptions propagate.
            try
            {
                onlineRaces = await new ApiOperationGetOnlineRacesList().SendAsync(true);
                this.LastRefreshed = Backend.Utils.DateTimeUtils.Now;
                return true;
            }
            catch (Api.ApiException)
            {
                return false;
            }
        }

        public Task<OnlineRaceData> GetOnlineRaceDetailFromApi(int raceId)
        {
            return new ApiOperationGetOnlineRaceDetail(raceId).SendAsync();
        }

        public async Task Register(int raceId, string password = null)
        {
            try
            {
                var apiCall = new ApiOperationOnlineRaceRegister(raceId);
                // A null password leaves the operation's own Password untouched.
                if (password != null)
                {
                    apiCall.Password = password;
                }

                await apiCall.SendAsync(true);

                // The cache is only changed after the API call succeeds, and the Contains check
                // keeps the user id from being added twice.
                var race = GetOnlineRace(raceId);
                if (race != null && !race.RacerIds.Contains(userId))
                {
                    race.RacerIds.Add(userId);
                }
            }
            catch (Api.ApiException)
            {
                throw;
            }
        }

        public async Task Unregister(int raceId)
        {
            try
            {
                await new ApiOperationOnlineRaceUnregister(raceId).SendAsync(true);
                var race = GetOnlineRace(raceId);
                if (race != null)
                {
                    // The cache is only changed after the API call succeeds.
                    race.RacerIds.Remove(userId);
                }
            }
            catch (Api.ApiException)
            {
                throw;
            }
        }

        public void StartServerTimeSynchronization()
        {
            // Only one synchronizer runs at a time; repeat calls while it runs do nothing.
            if (ServerTimeSynchronizing)
            {
                return;
            }

            ntpSynchronizer = new NtpSynchronizer(Settings.AppConfig.NtpServer);
            // The result is handled on the UI thread, where the Clock reading, the local UTC time
            // and the offset are captured together, so ServerTimeUtc stays consistent.
            ntpSynchronizer.Finished +=
                (s, offset) =>
                    Execute.BeginOnUIThread(() =>
                    {
                        synchronizationClockTime = PeldaRia.Utils.Clocks.Clock.Now;
                        synchronizationDateTimeUtc = DateTime.UtcNow;
                        serverTimeOffset = offset;
                        StopServerTimeSynchronization(true);
                    })
                ;
            ntpSynchronizer.Start();
        }

        public void StopServerTimeSynchronization()
        {
            StopServerTimeSynchronization(false);
        }

        private void StopServerTimeSynchronization(bool success)
        {
            // Returns early when no synchronizer runs, so a late stop or Dispose does not raise
            // the event again.
            if (!ServerTimeSynchronizing)
            {
                return;
            }

            ntpSynchronizer.Stop();
            ntpSynchronizer = null;

            // A failed or cancelled run sets this back to false, even after an earlier success, so
            // ServerTimeUtc falls back to local UTC.
            ServerTimeSynchronized = success;
            ServerTimeSynchronizationFinished?.Invoke(typeof(OnlineRaceManager), success);

            if (success)
            {
                messenger.PublishOnCurrentThread(new ServerTimeSynchronizedMessage(serverTimeOffset));
            }
        }
        #endregion

        /// <summary>
        /// Stops a running synchronization as a failure.
        /// </summary>
        public void Dispose()
        {
            StopServerTimeSynchronization(false);
        }
    }
}
