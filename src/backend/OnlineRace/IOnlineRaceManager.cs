/*
 * Manages online races: a cached race list with its refresh time, per-race detail lookups,
 * registration, and synchronization with server time that is started and stopped explicitly and
 * reports its result by event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.OnlineRace
{
    public interface IOnlineRaceManager
    {
        /// <summary>
        /// Holds the cached race list, which RefreshOnlineRacesFromApi reloads; LastRefreshed
        /// records when.
        /// </summary>
        IReadOnlyList<OnlineRaceData> OnlineRaces { get; }
        DateTime LastRefreshed { get; }
        bool ServerTimeSynchronizing { get; }
        bool ServerTimeSynchronized { get; }
        DateTime ServerTimeUtc { get; }


        /// <summary>
        /// The bool argument carries the result of the synchronization that has just finished.
        /// </summary>
        event EventHandler<bool> ServerTimeSynchronizationFinished;

        /// <summary>
        /// Reads from the cached list, unlike GetOnlineRaceDetailFromApi, which is asynchronous.
        /// </summary>
        OnlineRaceData GetOnlineRace(int id);

        Task<bool> RefreshOnlineRacesFromApi();

        Task<OnlineRaceData> GetOnlineRaceDetailFromApi(int raceId);

        /// <summary>
        /// Takes a race id and a password string when registering for a race.
        /// </summary>
        Task Register(int raceId, string password);

        Task Unregister(int raceId);

        /// <summary>
        /// Starts the synchronization that ServerTimeSynchronizing and ServerTimeSynchronized then
        /// report on.
        /// </summary>
        void StartServerTimeSynchronization();

        void StopServerTimeSynchronization();
    }
}
