// Stand-in of the online race server (a game's server): the riders' rooms over LiteNetLib on 127.0.0.1.
// A client connects with a ConnectRequestMessage naming its room (riders on a route, or an online race); an old
// protocol version is refused with ConnectRefused(OldClient), a room that doesn't exist (no such route or race, or a
// finished race) with a plain rejection. In its room each rider gets the others' RidersInfo (when they come and on
// request), every second the RidersRuntimeData of everyone in the room (in a route room with the data's age in ms as
// its time; in a race room with the race time the rider sent), a Disconnected status for one who leaves, and in a
// race the split results: each result sent is kept and the split's whole list goes to the room; a request gets it.
// All the work is done on one thread that polls the network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon;
using MPCommon.Messages;

namespace RaceServer
{
    public sealed partial class Server : IDisposable
    {
        public const uint MinProtocolVersion = 3;
        const int RuntimeDataIntervalMs = 1000;

        sealed class Rider
        {
            public NetPeer Peer;
            public Room Room;
            public RiderInfo Info;
            public RiderRuntimeData Data;
            public DateTime DataReceivedUtc;
        }

        sealed class Room
        {
            public RoomId Id;
            public readonly List<Rider> Riders = new List<Rider>();
            public readonly Dictionary<short, Dictionary<int, uint>> SplitResults = new Dictionary<short, Dictionary<int, uint>>();
        }

        readonly Func<RoomId, bool> roomExists;
        readonly MPNetSerializer serializer = new MPNetSerializer();
        readonly EventBasedNetListener listener = new EventBasedNetListener();
        readonly NetManager manager;
        readonly Dictionary<RoomId, Room> rooms = new Dictionary<RoomId, Room>();
        readonly Dictionary<NetPeer, Rider> riders = new Dictionary<NetPeer, Rider>();
        Thread thread;
        volatile bool running;
        DateTime lastRuntimeDataSent = DateTime.MinValue;

        /// <param name="roomExists">whether a room may be joined (the routes and races the API server knows)</param>
        public Server(Func<RoomId, bool> roomExists)
        {
            this.roomExists = roomExists;
            listener.ConnectionRequestEvent += OnConnectionRequest;
            listener.NetworkReceiveEvent += OnNetworkReceive;
            listener.PeerDisconnectedEvent += OnPeerDisconnected;
            manager = new NetManager(listener) { IPv6Enabled = false };
        }

        /// <summary>The UDP port it listens on, once started.</summary>
        public int Port => manager.LocalPort;

        /// <summary>Listens on 127.0.0.1:port (0: a free port) and serves on a thread of its own.</summary>
        public void Start(int port)
        {
            if (!manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port))
                throw new InvalidOperationException($"The race server can't listen on 127.0.0.1:{port}.");
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "RaceServer" };
            thread.Start();
        }

        public void Dispose()
        {
            running = false;
            thread?.Join(2000);
            manager.Stop();
        }

        void Run()
        {
            while (running)
            {
                manager.PollEvents();
                if (DateTime.UtcNow.Subtract(lastRuntimeDataSent).TotalMilliseconds >= RuntimeDataIntervalMs)
                {
                    lastRuntimeDataSent = DateTime.UtcNow;
                    foreach (var room in rooms.Values)
                        SendRuntimeData(room);
                }
                Thread.Sleep(10);
            }
        }

        void OnConnectionRequest(ConnectionRequest request)
        {
            ConnectRequestMessage msg;
            try
            {
                if (serializer.DeserializeType(request.Data) != MessageType.ConnectRequest)
                {
                    request.Reject();
                    return;
                }
                msg = serializer.DeserializeBody<ConnectRequestMessage>(request.Data);
            }
            catch (MPNetSerializerException)
            {
                request.Reject();
                return;
            }

            if (msg.ProtocolVersion < MinProtocolVersion)
            {
                request.Reject(serializer.Serialize(MessageType.ConnectRefused, new ConnectRefusedMessage { Reason = ConnectRefusedReason.OldClient }));
                return;
            }
            if (msg.RoomId.IsFake || !roomExists(msg.RoomId))
            {
                Console.WriteLine($"RaceServer: refused {request.RemoteEndPoint}, no room {msg.RoomId}");
                request.Reject();
                return;
            }

            if (!rooms.TryGetValue(msg.RoomId, out var room))
                rooms[msg.RoomId] = room = new Room { Id = msg.RoomId };
            var peer = request.Accept();
            var rider = new Rider { Peer = peer, Room = room };
            riders[peer] = rider;
            room.Riders.Add(rider);
            Console.WriteLine($"RaceServer: {request.RemoteEndPoint} ({msg.AppId}) joined room {msg.RoomId}");
        }

        void OnPeerDisconnected(NetPeer peer, DisconnectInfo info)
        {
            if (!riders.Remove(peer, out var rider))
                return;
            var room = rider.Room;
            room.Riders.Remove(rider);
            Console.WriteLine($"RaceServer: rider {rider.Info?.Id} left room {room.Id} ({info.Reason})");
            if (rider.Info != null)
            {
                var left = new RidersRuntimeDataMessage();
                left.RidersData.Add(new RiderRuntimeData { Id = rider.Info.Id, Status = RiderStatus.Disconnected, Distance = rider.Data?.Distance ?? 0 });
                foreach (var other in room.Riders)
                    Send(other, MessageType.RidersRuntimeData, left, DeliveryMethod.ReliableOrdered);
            }
            if (room.Riders.Count == 0)
                rooms.Remove(room.Id);
        }

        void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            try
            {
                if (!riders.TryGetValue(peer, out var rider))
                    return;
                switch (serializer.DeserializeType(reader))
                {
                    case MessageType.RidersInfo:
                        OnRidersInfo(rider, serializer.DeserializeBody<RidersInfoMessage>(reader));
                        break;
                    case MessageType.RidersInfoRequest:
                        OnRidersInfoRequest(rider, serializer.DeserializeBody<RidersInfoRequestMessage>(reader));
                        break;
                    case MessageType.RidersRuntimeData:
                        var data = serializer.DeserializeBody<RidersRuntimeDataMessage>(reader).RidersData.FirstOrDefault();
                        if (data != null && rider.Info != null && data.Id == rider.Info.Id)
                        {
                            rider.Data = data;
                            rider.DataReceivedUtc = DateTime.UtcNow;
                        }
                        break;
                    case MessageType.SplitResults:
                        OnSplitResults(rider, serializer.DeserializeBody<SplitResultsMessage>(reader));
                        break;
                    case MessageType.SplitResultsRequest:
                        var index = serializer.DeserializeBody<SplitResultsRequestMesage>(reader).Index;
                        Send(rider, MessageType.SplitResults, SplitResults(rider.Room, index), DeliveryMethod.ReliableOrdered);
                        break;
                }
            }
            catch (MPNetSerializerException e)
            {
                Console.WriteLine($"RaceServer: a packet from {peer} dropped: {e.Message}");
            }
            finally
            {
                reader.Recycle();
            }
        }

        void OnRidersInfo(Rider rider, RidersInfoMessage msg)
        {
            var info = msg.Riders.FirstOrDefault();
            if (info == null)
                return;
            rider.Info = info;
            Console.WriteLine($"RaceServer: rider {info.Id} ({info.Username}) in room {rider.Room.Id}");

            var others = rider.Room.Riders.Where(r => r != rider && r.Info != null).ToList();
            var mine = new RidersInfoMessage();
            mine.Riders.Add(info);
            foreach (var other in others)
                Send(other, MessageType.RidersInfo, mine, DeliveryMethod.ReliableOrdered);

            if (others.Count > 0)
            {
                var theirs = new RidersInfoMessage();
                theirs.Riders.AddRange(others.Select(r => r.Info));
                Send(rider, MessageType.RidersInfo, theirs, DeliveryMethod.ReliableOrdered);
            }
        }

        void OnRidersInfoRequest(Rider rider, RidersInfoRequestMessage msg)
        {
            if (!msg.HasRiderIds)
                return;
            var answer = new RidersInfoMessage();
            answer.Riders.AddRange(rider.Room.Riders.Where(r => r.Info != null && msg.RiderIds.Contains(r.Info.Id)).Select(r => r.Info));
            if (answer.Riders.Count > 0)
                Send(rider, MessageType.RidersInfo, answer, DeliveryMethod.ReliableOrdered);
        }

        void OnSplitResults(Rider rider, SplitResultsMessage msg)
        {
            if (rider.Room.Id.Kind != RideKind.OnlineRace || msg.Index < 0)
                return;
            if (!rider.Room.SplitResults.TryGetValue(msg.Index, out var results))
                rider.Room.SplitResults[msg.Index] = results = new Dictionary<int, uint>();
            foreach (var result in msg.Results)
                results[result.RiderId] = result.Time;

            var all = SplitResults(rider.Room, msg.Index);
            foreach (var other in rider.Room.Riders)
                Send(other, MessageType.SplitResults, all, DeliveryMethod.ReliableOrdered);
        }

        static SplitResultsMessage SplitResults(Room room, short index)
        {
            var msg = new SplitResultsMessage { Index = index };
            if (room.SplitResults.TryGetValue(index, out var results))
                msg.AddResultRange(results.OrderBy(r => r.Value).Select(r => new SplitResult { RiderId = r.Key, Time = r.Value }));
            return msg;
        }

        void SendRuntimeData(Room room)
        {
            var msg = new RidersRuntimeDataMessage();
            var now = DateTime.UtcNow;
            foreach (var rider in room.Riders.Where(r => r.Data != null))
            {
                var data = rider.Data;
                msg.RidersData.Add(new RiderRuntimeData
                {
                    Id = data.Id,
                    // a route room's riders ride on their own clocks: the time is how old the data is
                    Time = room.Id.Kind == RideKind.Route ? (uint)now.Subtract(rider.DataReceivedUtc).TotalMilliseconds : data.Time,
                    Status = data.Status,
                    Distance = data.Distance,
                    SpeedInner = data.SpeedInner,
                    PowerInner = data.PowerInner,
                    CadenceInner = data.CadenceInner,
                });
            }
            if (msg.RidersData.Count == 0)
                return;
            foreach (var rider in room.Riders)
                Send(rider, MessageType.RidersRuntimeData, msg, DeliveryMethod.Sequenced);
        }

        void Send(Rider rider, MessageType type, IMPNetSerializable body, DeliveryMethod method) =>
            rider.Peer.Send(serializer.Serialize(type, body), method);
    }
}
