/*
 * Drives the split overlay. Each UpdateSplit call refreshes the leaderboard at most about once a
 * second, or at once when the split is passed, and switches the side panel between approach
 * progress and the result card. GetResultsToDisplay adds or finds the main rider among the backend
 * results and trims the list to the capacity of the view's columns. Once the split is passed, the
 * view is destroyed after 15 seconds and the hidding flag makes every later call return early. The
 * unit system and settings are read once in Awake, and the view is the SplitResultsView on the
 * same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultsViewController : ViewController
    {
        private const int HideSplitResultsInterval = 15; // seconds

        public UnitSystem UnitSystem { get; private set; }

        public UserSettingsData Settings { get; private set; }

        private SplitResultsView view;

        private bool hidding;

        private TimeSpan resultsUpdateTimestamp;

        /// <summary>
        /// Row capacity is columns × 3, so two columns hold 6 rows. It is 0 while there is no view.
        /// </summary>
        private int MaxResultsToDisplayCount => view == null ? 0 : view.ResultColumns * SplitResultsView.ResultsPerColumn;

        protected override void Awake()
        {
            base.Awake();
            UnitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
            Settings = IoC.Get<IUserManager>().GetSettings();
            view = GetComponent<SplitResultsView>();
        }

        public void UpdateSplit(RouteDetailSplitData currentSplit, List<UserSplitResultData> results, RouteRider mainRider, double splitTime, bool splitPassed, bool onlineRace)
        {
            if (hidding)
            {
                return;
            }

            // Rows refresh when more than a second has passed since the last refresh. splitPassed
            // forces a final refresh so the passing time is shown.
            if (Clock.SecondsSince(resultsUpdateTimestamp) > 1.0f || splitPassed)
            {
                UpdateResults(results, mainRider, splitTime, splitPassed, onlineRace);
                resultsUpdateTimestamp = Clock.Now;
            }

            if (splitPassed)
            {
                var splitRank = SplitsHelper.GetSplitRank(splitTime, results, onlineRace);
                view.ShowOnSplitPanel(currentSplit.Name, mainRider.Name, splitRank, splitTime);
                // HideAfter sets hidding, so after the split is passed this method returns at its
                // first check until the view is destroyed.
                HideAfter(HideSplitResultsInterval);
            }
            else
            {
                view.UpdateApproachingSplitPanel(currentSplit.Name, currentSplit.Distance, mainRider.RouteDistance);
            }
        }

        private void UpdateResults(List<UserSplitResultData> splitResults, RealRider mainRider, double splitTime, bool splitPassed, bool onlineRace)
        {
            var results = GetResultsToDisplay(splitResults, mainRider, splitTime, splitPassed, onlineRace, out var mainRiderIndex, out var leaderIndex);

            // With no rows, or only one, the existing rows are left as they were.
            if (results == null || results.Count <= 1)
            {
                return;
            }

            // Drops surplus trailing rows. When the new list is longer the count is negative,
            // nothing is removed, and SetResultView adds the rows that are missing.
            view.RemoveResults(view.DisplayedResults - results.Count);

            for (var i = 0; i < results.Count; ++i)
            {
                var result = results[i];
                var mine = i == mainRiderIndex;
                var leader = i == leaderIndex;
                // Row colour cycles through the palette by display index. Each row gets the leader
                // row's time for comparison, or 0 when leaderIndex is -1.
                view.SetResultView(i, result.Position, Colors.RiderColors[i % Colors.RiderColors.Length], result.UserAvatarUrl, result.UserName, result.Time.TotalSeconds, leaderIndex != -1 ? results[leaderIndex].Time.TotalSeconds : 0.0, mine, leader);
            }
        }

        private void HideAfter(float delay)
        {
            if (hidding)
            {
                return;
            }

            // The Invoke is scheduled only once because hidding is set here and checked above.
            Invoke(nameof(Hide), delay);
            hidding = true;
        }

        private void Hide()
        {
            Destroy(view.gameObject);
        }

        private List<SplitResult> GetResultsToDisplay(List<UserSplitResultData> splitResults, RealRider mainRider, double splitTime, bool splitPassed, bool onlineRace,
            out int mainRiderIndex, out int leaderIndex)
        {
            if (onlineRace)
            {
                return GetOnlineRaceResultsToDisplay(splitResults, mainRider, splitTime, splitPassed, out mainRiderIndex, out leaderIndex);
            }
            return GetRaceResultsToDisplay(splitResults, mainRider, splitTime, splitPassed, out mainRiderIndex, out leaderIndex);
        }

        /// <summary>
        /// The main rider's record is always inserted, so results is never empty and results[0] is
        /// safe. Row 0 is the first entry; the others start at the main rider and continue until
        /// capacity. With the rider inserted at 4 and capacity 6, rows are entries 0 and 4–8.
        /// </summary>
        private List<SplitResult> GetRaceResultsToDisplay(List<UserSplitResultData> splitResults, RealRider mainRider, double splitTime, bool splitPassed,
            out int mainRiderIndex, out int leaderIndex)
        {
            var results = splitResults?.ToList();

            if (results == null)
            {
                results = new List<UserSplitResultData>();
            }

            var mainRiderResult = CreateMainRiderResult(mainRider, splitTime);

            mainRiderIndex = SplitsHelper.InsertSplitResult(results, mainRiderResult);

            var displayResults = new List<SplitResult>();

            var leader = new SplitResult(results[0]);
            // Position 0 is used for the main rider's own row until the split is passed. Here that
            // applies when the rider is first.
            leader.Position = mainRiderIndex != 0 || splitPassed ? 1 : 0;

            displayResults.Add(leader);

            for (var i = Math.Max(mainRiderIndex, 1); i < results.Count && displayResults.Count < MaxResultsToDisplayCount; ++i)
            {
                var result = new SplitResult(results[i]);
                // Before passing, rows after the inserted rider take i rather than i+1, which
                // cancels the shift from the insertion: entry 5 shows 5. After passing, every row
                // shows i+1.
                result.Position = i < mainRiderIndex || splitPassed ? i + 1 : i == mainRiderIndex ? 0 : i;
                displayResults.Add(result);
            }

            // After trimming, the main rider is row 0 when first and otherwise row 1. The loop
            // starts at the rider's index.
            mainRiderIndex = mainRiderIndex == 0 ? 0 : 1;
            // When the main rider is row 0, row 1 becomes the reference row, or -1 when there is
            // no row 1. Otherwise row 0 is.
            leaderIndex = mainRiderIndex == 0 ? displayResults.Count > 1 ? 1 : -1 : 0;

            return displayResults;
        }

        /// <summary>
        /// An existing entry with the main rider's UserId is used as it is; a record is inserted
        /// only when none matches. The rows are the first entry plus a window that ends at the main
        /// rider.
        /// </summary>
        private List<SplitResult> GetOnlineRaceResultsToDisplay(List<UserSplitResultData> splitResults, RealRider mainRider, double splitTime, bool splitPassed,
            out int mainRiderIndex, out int leaderIndex)
        {
            var results = splitResults?.ToList();

            if (results == null)
            {
                results = new List<UserSplitResultData>();
            }

            mainRiderIndex = results.FindIndex(r => r.UserId == mainRider.UserId);

            if (mainRiderIndex == -1)
            {
                var mainRiderResult = CreateMainRiderResult(mainRider, splitTime);
                mainRiderIndex = SplitsHelper.InsertSplitResult(results, mainRiderResult);
            }

            var displayResults = new List<SplitResult>();

            var leader = new SplitResult(results[0]);
            leader.Position = mainRiderIndex != 0 || splitPassed ? 1 : 0;

            displayResults.Add(leader);

            // The window holds at most capacity − 1 rows. With capacity 6 and the rider at 10, i
            // runs 6–10, making 6 rows. With the rider at 0 the loop does not run, and
            // UpdateResults discards the single row.
            for (var i = Math.Max(1, mainRiderIndex - (MaxResultsToDisplayCount - 2)); i <= mainRiderIndex; ++i)
            {
                var result = new SplitResult(results[i]);
                result.Position = i < mainRiderIndex || splitPassed ? i + 1 : i == mainRiderIndex ? 0 : i;
                displayResults.Add(result);
            }

            // The main rider is always the last displayed row in this mode.
            mainRiderIndex = displayResults.Count - 1;
            leaderIndex = mainRiderIndex == 0 ? displayResults.Count > 1 ? 1 : -1 : 0;

            return displayResults;
        }

        /// <summary>
        /// The record leaves Position at its default and takes the avatar URL from the rider's user
        /// id.
        /// </summary>
        public static UserSplitResultData CreateMainRiderResult(RealRider mainRider, double splitTime)
        {
            return new UserSplitResultData()
            {
                UserId = mainRider.UserId,
                UserName = mainRider.Name,
                Time = TimeSpan.FromSeconds(splitTime),
                UserAvatarUrl = UIUtils.GetAvatarUrl(mainRider.UserId)
            };
        }
    }
}
