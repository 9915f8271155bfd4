/*
 * Tracks a rider's distance against a route's splits. Update compares the previous and the new
 * distance to report a crossed split through SplitPassedAction, and to find the split now being
 * approached. Split results are kept in a list parallel to the splits, built empty from the split
 * distances when none are given.
 */
using Sydenor.Backend.Route.Detail;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Training.Splits
{
    public class SplitsChecker
    {
        /// <summary>
        /// Index of the split the rider is within CurrentSplitThreshold of, or -1 when there is
        /// none.
        /// </summary>
        public int CurrectSplitIndex { get; private set; } = -1;
        public const int CurrentSplitThreshold = 500;

        private List<RouteDetailSplitData> splits;
        private List<RouteSplitResultData> splitResults;

        private double distance;

        public Action<int> SplitPassedAction;

        public SplitsChecker(List<RouteDetailSplitData> sortedSplits, List<RouteSplitResultData> sortedSplitResults, double distance)
        {
            splits = sortedSplits;
            if (sortedSplitResults != null)
            {
                splitResults = sortedSplitResults;
            }
            else
            {
                // One placeholder per split, carrying only its distance, so indexes match the
                // splits list.
                splitResults = new List<RouteSplitResultData>();
                foreach (RouteDetailSplitData split in sortedSplits)
                {
                    RouteSplitResultData splitResult = new RouteSplitResultData();
                    splitResult.Distance = split.Distance;
                    splitResults.Add(splitResult);
                }
            }
            this.distance = distance;
        }

        public RouteDetailSplitData GetSplit(int index)
        {
            return splits[index];
        }

        public List<UserSplitResultData> GetSplitResults(int index)
        {
            return splitResults[index].UserResults;
        }

        public void SetSplitResults(int index, List<UserSplitResultData> splitResults)
        {
            this.splitResults[index].UserResults = splitResults;
        }

        public List<UserSplitResultData> FinishSplitResults
        {
            // Null when there are no splits.
            get => splitResults.LastOrDefault()?.UserResults;
        }

        public void Update(double distance)
        {
            double oldDistance = this.distance;
            this.distance = distance;

            //Check if the split was reached
            int splitIndexPassed = splits.FindIndex(s => oldDistance < s.Distance && distance >= s.Distance);
            if (splitIndexPassed != -1)
            {
                SplitPassedAction?.Invoke(splitIndexPassed);
            }

            //Check how far ahead to check
            CurrectSplitIndex = splits.FindIndex(s => distance > s.Distance - CurrentSplitThreshold && distance <= s.Distance);
        }
    }
}
