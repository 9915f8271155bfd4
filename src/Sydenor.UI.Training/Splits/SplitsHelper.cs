/*
 * Ranking helpers for split results. InsertSplitResult keeps a list sorted by time. GetSplitRank
 * turns a time into a place and returns a negative number when neighbouring positions are not
 * consecutive, which SplitResultView shows as "N+".
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Training.Splits
{
    public static class SplitsHelper
    {
        /// <summary>
        /// sortedResults must be ordered by time ascending. Returns the insert index, or -1 for a
        /// null list, with nothing inserted.
        /// </summary>
        public static int InsertSplitResult(List<UserSplitResultData> sortedResults, UserSplitResultData result)
        {
            if (sortedResults == null)
            {
                return -1;
            }

            if (sortedResults.Count == 0)
            {
                sortedResults.Add(result);
                return 0;
            }

            int index = sortedResults.BinarySearch(result, new UserSplitResultDataTimeComparator());
            if (index < 0)
            {
                // When no equal time is found, the complement of BinarySearch's result is the
                // insertion point. When an equal time is found, the new result goes in at that
                // entry's index, ahead of it.
                index = ~index;
            }

            sortedResults.Insert(index, result);
            return index;
        }

        public static int GetSplitRank(double time, IEnumerable<UserSplitResultData> results, bool onlineRace = false)
        {
            if (results == null)
            {
                return 0;
            }

            if (onlineRace)
            {
                return GetOnlineRaceRank(time, results);
            }

            // Walks results in their given order and stops at the first slower time.
            foreach (UserSplitResultData r in results)
            {
                if (time < r.Time.TotalSeconds)
                {
                    // Example: positions 1,2,3 with times 10,20,30 and time 25 stop at position 3,
                    // whose predecessor is 2, so the rank is 3. With positions 1,2,7 the gap gives
                    // -2.
                    if (CheckContinuousRank(r, results.ToArray()))
                    {
                        int rank = r.Position;
                        return rank > 0 ? rank : 1;
                    }
                    else
                    {
                        // When r is the first entry GetPreviousRank gives 0, so the rank is 0 and
                        // the result view hides it.
                        return -GetPreviousRank(r, results.ToArray());
                    }
                }
            }

            if (results.Count() > 0)
            {
                UserSplitResultData lastResult = results.Last();
                // Slower than everyone: the position after the last one, unless that position is
                // 100 or more or not consecutive, in which case it is minus the last position.
                if (lastResult.Position < 100 && CheckContinuousRank(lastResult, results.ToArray()))
                {
                    return lastResult.Position + 1;
                }
                else
                {
                    return -results.Last().Position;
                }
            }
            else
            {
                return 1;
            }
        }

        private static int GetOnlineRaceRank(double time, IEnumerable<UserSplitResultData> results)
        {
            List<double> splitTimesOrdered = results.OrderBy(r => r.Time.TotalSeconds).Select(x => x.Time.TotalSeconds).ToList();
            if (!splitTimesOrdered.Contains(time))
            {
                splitTimesOrdered.Add(time);
                splitTimesOrdered = splitTimesOrdered.OrderBy(t => t).ToList();
            }

            // Gives the 1-based index of the first equal time. Times 10,20,30 with time 15 give 2,
            // and a time equal to an existing one shares its place.
            return splitTimesOrdered.IndexOf(time) + 1;
        }

        /// <summary>
        /// A single result always counts as continuous. Otherwise the entry must be one past its
        /// predecessor, or, for the first entry, one before its successor.
        /// </summary>
        private static bool CheckContinuousRank(UserSplitResultData result, UserSplitResultData[] results)
        {
            if (results.Length == 1)
            {
                return true;
            }

            int index = System.Array.IndexOf(results, result);
            int position = result.Position;

            if (index > 0)
            {
                return results[index - 1].Position == position - 1;
            }
            else if (results.Length > 1 && results[index + 1].Position == position + 1)
            {
                return true;
            }

            return false;
        }

        private static int GetPreviousRank(UserSplitResultData result, UserSplitResultData[] results)
        {
            // 0 when result is first or not in the array.
            int index = System.Array.IndexOf(results, result);
            if (index > 0)
            {
                return results[index - 1].Position;
            }

            return 0;
        }

        /// <summary>
        /// Orders by Time ascending, the order InsertSplitResult relies on.
        /// </summary>
        public class UserSplitResultDataTimeComparator : IComparer<UserSplitResultData>
        {
            public int Compare(UserSplitResultData x, UserSplitResultData y)
            {
                return x.Time.CompareTo(y.Time);
            }
        }
    }
}
