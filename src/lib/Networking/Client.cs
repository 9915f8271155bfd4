/*
 * Start creates a NetManager on the shared listener and sends a serialized ConnectRequestMessage
 * inside the connection request. The listener's handlers run only inside manager.PollEvents, so
 * Poll first applies what arrived and then, while Connected, sends what is due. The handlers share
 * the server peer, the state and the per-connection flags with Poll. A refused connection carries
 * a ConnectRefusedMessage that sets a refusal state or, for Redirect, starts a new attempt on the
 * same manager. Received runtime data and split results go to the worker, together with a pooled
 * request that collects the riders the worker lacks; the request is then sent.
 */
using System;
using System.Collections.Generic;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon
{
    // A rider's connection to the race server (LiteNetLib). It connects to the worker's room, sends the
    // rider's info once and its runtime data every second, asks for the info of riders it doesn't know,
    // and in an online race sends and asks for split results. Its events come out of Poll, on the caller's thread.
    public class Client
    {
        /// <summary>
        /// Because lastRuntimeDataSent is reset to DateTime.MinValue on each connection, the first
        /// Poll after connecting sends runtime data at once; after that, at most once per second.
        /// </summary>
        private const int RuntimeDataIntervalMs = 1000;
        /// <summary>
        /// Redirects 0, 1 and 2 are followed, so three are allowed and a fourth Redirect falls to
        /// the default case (DisconnectedByNetwork); only Start resets the count.
        /// </summary>
        private const int MaxRedirects = 3;

        private readonly string appId;
        private readonly IRouteClientWorker worker;
        private readonly MPNetSerializer serializer = new MPNetSerializer();
        private readonly EventBasedNetListener listener = new EventBasedNetListener();

        /// <summary>
        /// Null while stopped; Poll and Stop do nothing then.
        /// </summary>
        private NetManager manager;
        /// <summary>
        /// Set on connect and cleared on disconnect or Stop; Send dereferences it, so every caller
        /// checks it first.
        /// </summary>
        private NetPeer server;
        private ClientState state = ClientState.NotConnected;
        private bool riderInfoSent;
        private DateTime lastRuntimeDataSent = DateTime.MinValue;
        private int redirects;

        public event EventHandler<ClientState> StateChanged;

        // one way delay to the server, in milliseconds
        public uint Latency => this.server != null ? (uint) Math.Max(0, this.server.Ping) : 0;

        /// <summary>
        /// The handlers are attached once, to a listener that each NetManager made by Start reuses.
        /// </summary>
        public Client(string appId, IRouteClientWorker worker)
        {
            this.appId = appId;
            this.worker = worker;
            this.listener.PeerConnectedEvent += this.OnPeerConnected;
            this.listener.PeerDisconnectedEvent += this.OnPeerDisconnected;
            this.listener.NetworkReceiveEvent += this.OnNetworkReceive;
        }

        // endPoint: "host:port"
        public void Start(string endPoint)
        {
            // A running manager is stopped first, so a restart raises DisconnectedByClient before
            // Connecting.
            this.Stop();
            this.manager = new NetManager(this.listener);
            this.manager.Start();
            this.redirects = 0;
            this.Connect(endPoint);
        }

        public void Stop()
        {
            // Stopping a client that was never started raises no event.
            if (this.manager == null) return;
            this.manager.Stop();
            this.manager = null;
            this.server = null;
            this.SetState(ClientState.DisconnectedByClient);
        }

        public void Poll()
        {
            if (this.manager == null) return;
            this.manager.PollEvents();
            // Checked again because a StateChanged handler run inside PollEvents may have called
            // Stop.
            if (this.manager == null || this.server == null || this.state != ClientState.Connected) return;

            if (!this.riderInfoSent)
            {
                var info = new RidersInfoMessage();
                this.worker.FillRidersInfo(info);
                this.Send(MessageType.RidersInfo, info, DeliveryMethod.ReliableOrdered);
                this.riderInfoSent = true;
            }

            if (DateTime.UtcNow.Subtract(this.lastRuntimeDataSent).TotalMilliseconds >= RuntimeDataIntervalMs)
            {
                var data = new RidersRuntimeDataMessage();
                this.worker.FillRidersRuntimeData(data);
                // Sequenced delivery drops a late packet once a newer one has arrived, which suits
                // data that is replaced every second.
                this.Send(MessageType.RidersRuntimeData, data, DeliveryMethod.Sequenced);
                this.lastRuntimeDataSent = DateTime.UtcNow;
            }

            // Unlike runtime data, split results are asked of the worker on every Poll, not once a
            // second.
            if (this.worker is IOnlineRaceClientWorker raceWorker)
            {
                var results = new SplitResultsMessage();
                raceWorker.FillSplitResults(results);
                if (!results.IsEmpty)
                    this.Send(MessageType.SplitResults, results, DeliveryMethod.ReliableOrdered);

                var index = raceWorker.RequestSplitResults();
                // Any negative index means no request.
                if (index >= 0)
                    this.Send(MessageType.SplitResultsRequest, new SplitResultsRequestMesage { Index = index }, DeliveryMethod.ReliableOrdered);
            }
        }

        private void Connect(string endPoint)
        {
            // The port is taken after the last colon, so "host:7000" connects to "host" on 7000; a
            // null string, no colon, a leading colon or a non-numeric port makes no attempt.
            var colon = endPoint?.LastIndexOf(':') ?? -1;
            if (colon <= 0 || !int.TryParse(endPoint.Substring(colon + 1), out var port))
            {
                // The manager stays started, so Poll keeps running but sends nothing.
                this.SetState(ClientState.DisconnectedByNetwork);
                return;
            }

            var request = new ConnectRequestMessage
            {
                ProtocolVersion = this.serializer.ProtocolVersion,
                AppId = this.appId,
                RoomId = this.worker.RoomId,
            };
            this.SetState(ClientState.Connecting);
            try
            {
                // The request body rides in the connection request, so the server can refuse
                // before a peer exists.
                this.manager.Connect(endPoint.Substring(0, colon), port, this.serializer.Serialize(MessageType.ConnectRequest, request));
            }
            catch (Exception)
            {
                // the host name doesn't resolve or the socket can't send
                this.SetState(ClientState.DisconnectedByNetwork);
            }
        }

        private void Send(MessageType type, IMPNetSerializable body, DeliveryMethod method) =>
            this.server.Send(this.serializer.Serialize(type, body), method);

        private void SetState(ClientState newState)
        {
            // Setting the same state again raises no event.
            if (this.state == newState) return;
            this.state = newState;
            this.StateChanged?.Invoke(this, newState);
        }

        private void OnPeerConnected(NetPeer peer)
        {
            this.server = peer;
            // Each new connection, including one after a redirect, sends the rider's info again.
            this.riderInfoSent = false;
            this.lastRuntimeDataSent = DateTime.MinValue;
            this.SetState(ClientState.Connected);
        }

        private void OnPeerDisconnected(NetPeer peer, DisconnectInfo info)
        {
            this.server = null;
            // A rejection without data, or with an empty one, ends as DisconnectedByNetwork.
            if (info.Reason == DisconnectReason.ConnectionRejected && info.AdditionalData != null && info.AdditionalData.AvailableBytes > 0)
                this.OnConnectRefused(info.AdditionalData);
            else
                this.SetState(info.Reason == DisconnectReason.DisconnectPeerCalled ? ClientState.DisconnectedByClient : ClientState.DisconnectedByNetwork);
        }

        private void OnConnectRefused(NetDataReader reader)
        {
            ConnectRefusedMessage msg;
            try
            {
                // The type is read before the body, in the order the server wrote them.
                if (this.serializer.DeserializeType(reader) != MessageType.ConnectRefused)
                {
                    this.SetState(ClientState.DisconnectedByNetwork);
                    return;
                }
                msg = this.serializer.DeserializeBody<ConnectRefusedMessage>(reader);
            }
            catch (MPNetSerializerException)
            {
                this.SetState(ClientState.DisconnectedByNetwork);
                return;
            }

            switch (msg.Reason)
            {
                case ConnectRefusedReason.OldClient:
                    this.SetState(ClientState.ServerRefusedOldClient);
                    break;
                case ConnectRefusedReason.RiderAlreadyConnected:
                    this.SetState(ClientState.ServerRefusedRiderAlreadyConnected);
                    break;
                // The state is still Connecting here, so the new attempt's SetState(Connecting)
                // raises no event.
                case ConnectRefusedReason.Redirect when this.redirects < MaxRedirects:
                    this.redirects++;
                    this.Connect(msg.GetRedirectEndPoint());
                    break;
                default:
                    this.SetState(ClientState.DisconnectedByNetwork);
                    break;
            }
        }

        private void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            try
            {
                // A type not listed, or SplitResults for a worker that is not an online race
                // worker, is read and ignored.
                switch (this.serializer.DeserializeType(reader))
                {
                    case MessageType.RidersInfo:
                        this.worker.UpdateRidersInfo(this.serializer.DeserializeBody<RidersInfoMessage>(reader));
                        break;
                    case MessageType.RidersRuntimeData:
                    {
                        var data = this.serializer.DeserializeBody<RidersRuntimeDataMessage>(reader);
                        var request = this.GetInfoRequest();
                        this.worker.UpdateRidersRuntimeData(data, request);
                        this.SendInfoRequest(request);
                        break;
                    }
                    case MessageType.SplitResults when this.worker is IOnlineRaceClientWorker raceWorker:
                    {
                        var results = this.serializer.DeserializeBody<SplitResultsMessage>(reader);
                        var request = this.GetInfoRequest();
                        raceWorker.UpdateSplitResults(results, request);
                        this.SendInfoRequest(request);
                        break;
                    }
                }
            }
            catch (MPNetSerializerException)
            {
                // a packet that doesn't parse is dropped; the next ones carry the same kind of data
            }
            finally
            {
                // In finally, so the reader goes back to LiteNetLib's pool even when parsing
                // throws.
                reader.Recycle();
            }
        }

        private RidersInfoRequestMessage GetInfoRequest()
        {
            var request = this.serializer.MessagePool.Get<RidersInfoRequestMessage>();
            // workers add to RiderIds directly
            if (request.RiderIds == null) request.RiderIds = new List<int>();
            return request;
        }

        private void SendInfoRequest(RidersInfoRequestMessage request)
        {
            // The server can have disconnected while the worker ran.
            if (request.HasRiderIds && this.server != null)
                this.Send(MessageType.RidersInfoRequest, request, DeliveryMethod.ReliableOrdered);
        }
    }
}
