/*
 * Extends the route network controller for online races, which adds split results and a finish
 * state to the shared rider runtime data. Incoming split results are stored by UpdateSplitResults
 * and applied on the next Update. Update ranks them by time, stores them per split and raises
 * OnSplitDataChanged. Update also picks a split to request once the main rider is within 600
 * distance units before it, and RequestSplitResults hands that index out once. Local results from
 * SetSplitResult wait in a FIFO queue, and FillSplitResults sends at most one of them every 2
 * seconds. A result for the last split marks the main rider as Finished in the outgoing runtime
 * data.
 */
using System;
using Sydenor.Backend.Network;
using MPCommon;
using MPCommon.Messages;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using UnityEngine;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network
{
    public class OnlineRaceNetworkController : NetworkController, IOnlineRaceClientWorker
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        #region PublicEvents
        /// <summary>
        /// Raised with a split index and a fresh list of that split's results, from Update,
        /// UpdateRidersRuntimeData and UpdateRidersInfo.
        /// </summary>
        public event Action<int, List<UserSplitResultData>> OnSplitDataChanged;
        #endregion

        #region PrivateFileds
        /// <summary>
        /// Pairs a split index with a result waiting in splitResultsToSend.
        /// </summary>
        private struct LocalSplitResult
        {
            public int splitIndex;
            public SplitResult result;
        }

        /// <summary>
        /// The last entry is treated as the finish line by UpdateDataForNetRider, SetSplitResult
        /// and UpdateRidersRuntimeData.
        /// </summary>
        private RouteDetailSplitData[] splits;
        /// <summary>
        /// Holds one dictionary per split, in the same order as splits and keyed by rider user id,
        /// so each rider has at most one result per split.
        /// </summary>
        private List<Dictionary<int, UserSplitResultData>> splitsResults = new List<Dictionary<int, UserSplitResultData>>();

        /// <summary>
        /// Holds split indexes already chosen by CheckRequestSplitIndex, so each split is requested
        /// at most once.
        /// </summary>
        private HashSet<int> requestedSplits = new HashSet<int>();

        /// <summary>
        /// MinValue lets the first throttle check pass at once; the same holds for lastSplitSend.
        /// </summary>
        private System.DateTime lastSplitRequestCheck = System.DateTime.MinValue;
        private System.DateTime lastSplitSend = System.DateTime.MinValue;

        /// <summary>
        /// A value of -1 means no request is pending; RequestSplitResults consumes it.
        /// </summary>
        private short requestedSplitIndex = -1;
        /// <summary>
        /// A value of -1 means no received results are waiting; UpdateSplitResults sets it together
        /// with recievedSplitResults, and Update applies and clears both.
        /// </summary>
        private int recievedSplitIndex = -1;

        private List<SplitResult> recievedSplitResults;
        /// <summary>
        /// Once this is non-null, GetRiderRuntimeData reports Finished with this time.
        /// </summary>
        private SplitResult finishResult;

        /// <summary>
        /// Set the first time the server echoes the main rider as Finished.
        /// </summary>
        private System.DateTime finishConfirmTimeStamp = System.DateTime.MinValue;
        #endregion

        #region PublicProperties
        public bool IsFinishStatusConfirmed => finishConfirmTimeStamp != DateTime.MinValue;
        #endregion

        #region Methods
        /// <summary>
        /// Creates one empty result dictionary per split, so split indexes and splitsResults
        /// indexes line up.
        /// </summary>
        public OnlineRaceNetworkController(RouteDetailSplitData[] splits, OnlineRaceTraining routeTraining, string endPoint, string clientAppID) : base(routeTraining, endPoint, clientAppID)
        {
            this.splits = splits;
            for(int i = 0; i < splits.Length; i ++)
            {
                splitsResults.Add(new Dictionary<int, UserSplitResultData>());
            }
        }

        public List<UserSplitResultData> GetSplitResults(int splitIndex)
        {
            // An index at or past the number of splits yields a new empty list instead of
            // throwing.
            var dict = splitIndex < splitsResults.Count ? splitsResults[splitIndex] : null;
            return dict != null ? dict.Values.ToList() : new List<UserSplitResultData>();
        }

        public override void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // Counts the finish results before the base pass, so finishers added by
            // UpdateDataForNetRider during that pass show up as a larger count.
            int index = splits.Length - 1;
            int resultsCount = splitsResults[index].Count;
            base.UpdateRidersRuntimeData(msg, infoRequestMsg);
            if (splitsResults[index].Count > resultsCount) {
                // event when some rider results are received
                OnSplitDataChanged?.Invoke(index, splitsResults[index].Values.ToList());
            }
        }

        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            // The base call still runs for finished riders, so connect, disconnect and
            // info-request handling stays the same.
            var endofRace = base.UpdateDataForNetRider(netRider, data);

            if (data.Status == RiderStatus.Finished)
            {
				// its main rider
				var realRider = GetOnlineRaceTraining().MainRider;
				// The main rider's own finish is not recorded as a net result here; it arrives
				// through SetSplitResult.
				if (realRider.UserId == data.Id)
				{
					return false;
				}

				// Example: rider 42 reports Finished with Time 125000, so the last split gets an
				// entry of 2:05 for 42; if 42 is not in riderInfos, the entry has no name and the
				// method returns true, which asks for that rider's info.
				var index = splits.Length - 1;                
                if (!splitsResults[index].ContainsKey(data.Id))
                {
                    var userSplit = ConvertSplitResult(data.Id, data.Time);
                    splitsResults[index].Add(data.Id, userSplit);
					if (!riderInfos.ContainsKey(data.Id))
					{
                        endofRace = true;
                    }
                }
            }
			return endofRace;
        }

        private List<UserSplitResultData> ConvertSplitResults(List<SplitResult> mpSplitResult)
        {
            return mpSplitResult.Select(ConvertSplitResult).ToList();
        }

        private UserSplitResultData ConvertSplitResult(SplitResult mpSplitResult)
        {
            return ConvertSplitResult(mpSplitResult.RiderId, mpSplitResult.Time);
        }

        /// <summary>
        /// Converts milliseconds to a TimeSpan, for example 90500 becomes 1:30.5. A rider missing
        /// from riderInfos leaves UserName and UserAvatarUrl null, and UpdateRidersInfo fills them
        /// in later.
        /// </summary>
        private UserSplitResultData ConvertSplitResult(int riderUserId, uint timeMs)
        {
            var info = riderInfos.Values.SingleOrDefault(r => r.UserId == riderUserId);
            return new UserSplitResultData() 
            { 
				UserId = riderUserId, 
                Time = TimeSpan.FromMilliseconds(timeMs),
                UserAvatarUrl = info?.AvatarUrl,                                                                                 
                UserName = info?.Name
            };
        }

        /// <summary>
        /// After the base pass registers the riders, fills in missing names and avatars across all
        /// splits from the message's rider list. An index is added to the notification list
        /// whenever it has a nameless entry, even if this message supplies none of those names.
        /// </summary>
        public override void UpdateRidersInfo(RidersInfoMessage msg)
        {
            base.UpdateRidersInfo(msg);
            var listOfUpdatedIndexes = new List<int>();
            for (int i=0; i<splitsResults.Count; ++i)
            {
                var results = splitsResults[i];
                var emptyNames = results.Values.Where(x => string.IsNullOrEmpty(x.UserName)).ToArray();
                if (emptyNames.Length > 0)
                {
                    listOfUpdatedIndexes.Add(i);
                }

                foreach (var result in emptyNames)
                {
                    var info = msg.Riders.FirstOrDefault(x => x.Id == result.UserId);
                    if (info != null)
                    {
                        // Updates the stored object in place, so the dictionary entry changes
                        // without being re-added.
                        result.UserName = info.Username;
                        result.UserAvatarUrl = info.AvatarUrl;
                    }
                }
            }
            foreach(var index in listOfUpdatedIndexes)
            {
                OnSplitDataChanged?.Invoke(index, splitsResults[index].Values.ToList());
            }
        }

        protected override void SetRuntimeDataForRealRider(RealRider realRider, RiderRuntimeData data)
        {
            // Later Finished echoes do not move the timestamp, so it keeps the first confirmation.
            if (!IsFinishStatusConfirmed && data.Status == RiderStatus.Finished)
            {
                finishConfirmTimeStamp = DateTime.UtcNow;
            }
            base.SetRuntimeDataForRealRider(realRider, data);
        }

        /// <summary>
        /// Keys the room by online race id rather than route id, so only riders in the same race
        /// share it.
        /// </summary>
        public override RoomId RoomId => new RoomId(RideKind.OnlineRace, GetOnlineRaceTraining().OnlineRace.Id);

        private OnlineRaceTraining GetOnlineRaceTraining()
        {
            return routeTraining as OnlineRaceTraining;
        }

        private void CheckRequestSplitIndex()
        {
            // Throttles the scan to once every 2 seconds. The timestamp is only set after both
            // guards pass, so while the guards fail the scan is retried on every call.
            double secSinceSplitRequestCheck = System.DateTime.UtcNow.Subtract(lastSplitRequestCheck).TotalSeconds;            
            if (secSinceSplitRequestCheck < 2)
            {
                return;
            }

            // Waits until the first rider info message is at least 5 seconds old. infosUpdated is
            // set only once, by the base UpdateRidersInfo.
            if (splits == null || splits.Length == 0 || infosUpdated == System.DateTime.MinValue || System.DateTime.UtcNow.Subtract(infosUpdated).TotalSeconds < 5)
            {
                return;
            }
            lastSplitRequestCheck = System.DateTime.UtcNow;

            for (short i = 0; i < splits.Length; ++i)
            {
                if (!requestedSplits.Contains(i))
                {
                    RouteDetailSplitData split = splits[i];
                    // Example: for a split at 5000, a rider at 4500 qualifies because 4400 < 4500
                    // < 5000, while a rider at 4300 does not. break limits each scan to one new
                    // request.
                    if (routeTraining.MainRider.RouteDistance < split.Distance && routeTraining.MainRider.RouteDistance > split.Distance - 600.0)
                    {
                        // An unconsumed earlier request is overwritten.
                        requestedSplitIndex = i;
                        requestedSplits.Add(i);
                        break;
                    }
                }
            }
        }

        private void UpdateSplitsResults(int index, List<UserSplitResultData> list)
        {
            Dictionary<int, UserSplitResultData> dict = splitsResults[index];
            // Sorts by time and gives positions 1..n; for example, times of 65 s and 60 s get
            // positions 2 and 1. Entries missing from the list keep their old Position.
            list = list.OrderBy(r => r.Time).ToList();
            int position = 1;
            foreach (var res1 in list)
            {
                res1.Position = position;
                dict[res1.UserId] = res1;
                ++position;
            }
        }

        public override void Update()
        {
            base.Update();

            // base.Update runs before this guard, so connection handling goes on even when this
            // subclass has nothing to do.
            if (routeTraining == null || routeTraining.Route == null || client == null) { return; }

            // Applies results stored by UpdateSplitResults here, so ranking and the event run
            // inside Update.
            if (recievedSplitIndex > -1)
            {
                log.Info("Split results recieved in online race controller index:{0}", recievedSplitIndex);

                UpdateSplitsResults(recievedSplitIndex, ConvertSplitResults(recievedSplitResults));
                OnSplitDataChanged?.Invoke(recievedSplitIndex, splitsResults[recievedSplitIndex].Values.ToList());

                recievedSplitIndex = -1;
                recievedSplitResults = null;
            }

            if (routeTraining.MainRider == null || splits == null) { return; }

            // CheckRequestSplitIndex needs the main rider's route distance, which is why the null
            // check comes first.
            CheckRequestSplitIndex();
        }

        /// <summary>
        /// A FIFO queue that FillSplitResults drains one entry at a time.
        /// </summary>
        private List<LocalSplitResult> splitResultsToSend = new List<LocalSplitResult>();

        public void SetSplitResult(int index, int riderUserId, TimeSpan time)
        {
            // The time is cut to whole milliseconds, for example 1:02.345 becomes 62345.
            var localSplit = new LocalSplitResult() 
            { 
                splitIndex = index,
                result = new SplitResult() { RiderId = riderUserId, Time = (uint)time.TotalMilliseconds }
            };
			
            // A result for the last split becomes the finish result that GetRiderRuntimeData
            // reports.
            if (index == splits.Length - 1)
            {
                finishResult = localSplit.result;
            }            

			// Every split result is queued, including the finish result.
			splitResultsToSend.Add(localSplit);
        }

        /// <summary>
        /// Unlike the base rule, this keeps the client running while prepared or finished, so split
        /// and finish data still flow; only NeedAppUpdate stops it.
        /// </summary>
        protected override bool ShouldClientStart()
        {
            if (NeedAppUpdate)
            {
                return false;
            }
            return true;
        }

        protected override void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            // Passes the race time since the start and the client latency, so the net rider is
            // placed on the race timeline.
            netRider.UpdateWithNetworkOnlineRaceData(data, TimeSpan.FromSeconds(GetOnlineRaceTraining().TimeFromStart), client.Latency);
        }

        protected override RiderRuntimeData GetRiderRuntimeData()
        {
            var base_data = base.GetRiderRuntimeData();
            // Finished takes priority over Prepared. While running, OnlineRaceTime in seconds
            // becomes milliseconds, for example 12.5 becomes 12500.
            if (finishResult != null) 
            {
                base_data.Status = RiderStatus.Finished;
                base_data.Time = finishResult.Time;
            }           
            else if(routeTraining.IsPrepared)
            {
                base_data.Status = RiderStatus.Prepared;
                base_data.Time = 0;
            }
            else
            {
                base_data.Status = RiderStatus.Running;
                base_data.Time = (uint)(GetOnlineRaceTraining().OnlineRaceTime * 1000);
            }
            return base_data;
        }

        public void FillSplitResults(SplitResultsMessage msg)
        {
            // When this returns early, msg stays empty and the queued entry waits for a later
            // call.
            double secFromLastSend = System.DateTime.UtcNow.Subtract(lastSplitSend).TotalSeconds;
            if (secFromLastSend < 2)
            {
                return;
            }

            if (splitResultsToSend.Count == 0) { return; }

            // Sends exactly one result per message, the oldest in the queue, and removes it only
            // after it has been written.
            var split = splitResultsToSend[0];
            msg.Index = (short)split.splitIndex;
            msg.AddResult(split.result);
            lastSplitSend = System.DateTime.UtcNow;
            splitResultsToSend.RemoveAt(0);
		}

        /// <summary>
        /// Returns the pending index once and then resets it; -1 means nothing is requested.
        /// </summary>
        public short RequestSplitResults()
        {
            short index = -1;
            if (requestedSplitIndex > -1)
            {
                index = requestedSplitIndex;
                requestedSplitIndex = -1;

                log.Info("Split index:{0} requested from controller", index);
            }
            return index;
        }

        public void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // Out-of-range indexes are dropped, so Update can index splitsResults without a check.
            if (msg.Index < 0 || msg.Index >= splitsResults.Count)
            {
                log.Info("Split results with unknown index:{0} ignored", msg.Index);
                return;
            }

            // Unknown rider ids are added to the info request, so the names left empty after
            // ranking can be filled in by UpdateRidersInfo.
            for (int i = 0; i < msg.Results.Count; ++i)
            {
                if (!riderInfos.ContainsKey(msg.Results[i].RiderId))
                {
                    infoRequestMsg.RiderIds.Add(msg.Results[i].RiderId);
                }
            }
            // A second message that arrives before Update runs replaces the first.
            this.recievedSplitResults = msg.Results;
            this.recievedSplitIndex = msg.Index;
        }
        #endregion
    }
}
