using MPCommon.Messages;

namespace MPCommon
{
    // The worker of an online race: it also sends the rider's split times and asks for the others'.
    public interface IOnlineRaceClientWorker : IRouteClientWorker
    {
        // adds the results to send now, if any
        void FillSplitResults(SplitResultsMessage msg);

        // the index of the split whose results to ask for now, or -1
        short RequestSplitResults();

        void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }
}
