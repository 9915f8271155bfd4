using MPCommon.Messages;

namespace MPCommon
{
    // The side of the app a Client works for: it names the room, fills what the rider sends
    // and takes what the race server sends of the other riders.
    public interface IRouteClientWorker
    {
        RoomId RoomId { get; }

        void FillRidersInfo(RidersInfoMessage msg);

        void FillRidersRuntimeData(RidersRuntimeDataMessage msg);

        void UpdateRidersInfo(RidersInfoMessage msg);

        // riders the worker doesn't know yet go into infoRequestMsg; the client asks the server for them
        void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }
}
