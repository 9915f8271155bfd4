/*
 * Drives the multiplayer client for a route ride. Update starts, polls or ends the Client
 * depending on ShouldClientStart, and reconnect attempts are limited to one a minute. As the
 * client's worker, it fills outgoing messages with the main rider's info and runtime data and
 * applies incoming ones. Info for riders not yet in the training is cached in riderInfos. When
 * runtime data arrives for a cached id, OnRiderConnected is raised. An unknown id is queued for an
 * info request. About every 5 seconds, riders silent for more than 30 seconds are reported
 * disconnected. Virtual hooks let a subclass change the start rule, the runtime data and how it is
 * applied.
 */
using System;
using MPCommon;
using MPCommon.Messages;
using PeldaRia.Utils;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using System.Collections.Generic;
using Sydenor.Backend.Route;

namespace Sydenor.Backend.Network
{
    public class NetworkController : IRouteClientWorker, INetworkProvider
    {
        protected RouteTraining routeTraining;
        protected Client client;

        /// <summary>
        /// Time of the last network disconnect; it keeps the failure message from repeating within
        /// 30 seconds.
        /// </summary>
        private System.DateTime lastDisconnectTimestampUTC = System.DateTime.MinValue;
        /// <summary>
        /// Set once, on the first UpdateRidersInfo; subclasses read it to know how long rider info
        /// has been flowing.
        /// </summary>
        protected System.DateTime infosUpdated = System.DateTime.MinValue;
        /// <summary>
        /// Starts at the current time, so the first inactivity sweep waits 5 seconds.
        /// </summary>
        private System.DateTime lastDisconnectCheck = System.DateTime.UtcNow;

        private const int ReconnectIntervalInSec = 60;
        /// <summary>
        /// MinValue lets the first connection attempt go ahead at once.
        /// </summary>
        private System.DateTime lastConnectionAttemp = System.DateTime.MinValue;
        /// <summary>
        /// Repeated notifications of the same state are ignored in Client_StateChanged.
        /// </summary>
        private ClientState lastClientState = ClientState.NotConnected;

        public event System.Action<NetRider> OnRiderConnected;
        public event System.Action<NetRider> OnRiderDisconnected;

        public event System.Action<string> ConnectionRefused;

        // net infos
        protected Dictionary<int, NetRider> riderInfos = new Dictionary<int, NetRider>();

        public string EndPoint { get; private set; }
        public string ClientAppId { get; private set; }
        /// <summary>
        /// Set once the server refuses an old client, and never reset, so the client stays stopped
        /// from then on.
        /// </summary>
        public bool NeedAppUpdate { get; private set; } = false;

        public NetworkController(RouteTraining routeTraining, string endPoint, string clientAppID)
        {
            this.routeTraining = routeTraining;
            this.EndPoint = endPoint;
            this.ClientAppId = clientAppID;
        }

        protected virtual void StartClient()
        {
            if (client != null || string.IsNullOrEmpty(EndPoint))
            {
                return;
            }

            // reconnect once every minute
            double secSinceConnect = System.DateTime.UtcNow.Subtract(lastConnectionAttemp).TotalSeconds;
            // A negative value, from a local clock moving back, is not throttled.
            if (secSinceConnect >= 0 && secSinceConnect < ReconnectIntervalInSec)
            {
                return;
            }

            lastConnectionAttemp = System.DateTime.UtcNow;
            // Clears cached rider info before each new connection, so the new session sends its
            // rider info again.
            riderInfos.Clear();
            client = new Client(ClientAppId, this);
            client.StateChanged += Client_StateChanged;
            client.Start(EndPoint);
        }

        public virtual void EndClient()
        {
            if (client != null)
            {
                // Unsubscribes before Stop, so state changes raised during or after stopping are
                // not handled here.
                client.StateChanged -= Client_StateChanged;
                client.Stop();
            }
            client = null;
        }

        private void Client_StateChanged(object sender, ClientState e)
        {
            // Only the two refusals and the two disconnect states are acted on;
            // DisconnectedByNetwork falls through to the shared disconnect handling below.
            if (lastClientState != e)
            {
                lastClientState = e;
                switch (e)
                {
                    case ClientState.ServerRefusedOldClient:
                        {
                            NeedAppUpdate = true;
                            if (this.ConnectionRefused != null)
                            {
                                this.ConnectionRefused(I18n.Other.Get("netVersionNotSupported"));
                            }
                            UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerOldVersion");
                            EndClient();
                        }
                        return;
                    case ClientState.ServerRefusedRiderAlreadyConnected:
                        {
                            if (this.ConnectionRefused != null)
                            {
                                this.ConnectionRefused(I18n.Other.Get("netUserAlreadyConnected"));
                            }
                            UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerRiderAlreadyConnected");
                            EndClient();
                        }
                        return;
                    case ClientState.DisconnectedByClient:
                        {
                            EndClient();
                            return;
                        }
                    case ClientState.DisconnectedByNetwork:
                        break;
                    default:
                        return;
                }
                var timeSinceDisconnect = System.DateTime.UtcNow.Subtract(lastDisconnectTimestampUTC);
                // Example: a drop 20 seconds after the previous network drop ends the client
                // silently, while a drop 40 seconds after it also reports a connection failure.
                if (timeSinceDisconnect.TotalSeconds > 30)
                {
                    if (this.ConnectionRefused != null)
                    {
                        this.ConnectionRefused(I18n.Other.Get("netMultiplayerConnectionFail"));
                    }
                }
                lastDisconnectTimestampUTC = System.DateTime.UtcNow;
                // Ending the client lets Update start a new one, subject to the 60 second limit.
                EndClient();
            }
        }

        protected virtual bool ShouldClientStart()
        {
            if (NeedAppUpdate)
            {
                return false;
            }
            // The base rule keeps the client off while the ride is prepared or finished.
            return !(routeTraining.IsPrepared || routeTraining.IsFinished);
        }

        public virtual void Update()
        {
            if (routeTraining == null || routeTraining.Route == null) { return; }

            // The inactivity sweep runs before the client checks, so it also runs while
            // disconnected.
            RemoveInactiveUsers();

            if (client == null)
            {
                if (!ShouldClientStart())
                {
                    return;
                }

                StartClient();
            }
            else
            {
                // A running client is shut down once the start rule no longer holds, for example
                // when the ride finishes.
                if (!ShouldClientStart())
                {
                    EndClient();
                    return;
                }

                client.Poll();
            }
        }

        protected virtual void RemoveInactiveUsers()
        {
            double secSinceLastCheck = System.DateTime.UtcNow.Subtract(lastDisconnectCheck).TotalSeconds;
            // Throttles the sweep to about once every 5 seconds; a negative gap from a local clock
            // moving back also skips it.
            if (secSinceLastCheck >= 0 && secSinceLastCheck <= 5f)
            {
                return;
            }

            lastDisconnectCheck = System.DateTime.UtcNow;
            var all = routeTraining.GetNetRiders();
            foreach (var rider in all)
            {
                // Removing a silent rider from riderInfos means later runtime data for that id is
                // treated as unknown and triggers an info request.
                if (rider.LastUpdateAge > 30)
                {
                    if (OnRiderDisconnected != null) { OnRiderDisconnected(rider); }
                    riderInfos.Remove(rider.UserId);
                }
            }
        }

        public virtual RoomId RoomId => new RoomId(RideKind.Route, routeTraining.RouteId);

        public virtual bool IsInitializationCompleted => true;

        private MPColor GetMPColor(UnityEngine.Color color)
        {
            // Scales each 0..1 channel to a byte with truncation, for example 0.5 becomes 127.
            return new MPColor((byte)(color.r * 255f), (byte)(color.g * 255f), (byte)(color.b * 255f));
        }

        public void FillRidersInfo(RidersInfoMessage msg)
        {
            var rider = routeTraining.MainRider;
            RiderInfo info = new RiderInfo();
            info.Username = rider.Name;
            info.Id = rider.UserId;
            info.IsRace = routeTraining.Race;
            // Male maps to 0 and any other gender maps to 1.
            info.Gender = (RiderGender)(rider.Gender == User.UserGender.Male ? 0 : 1);
            info.Color = GetMPColor(rider.UserColor);
            info.ColorSkin = GetMPColor(rider.SkinColor);
            info.JerseyId = (ushort)rider.JerseyId;
            info.Weight = (float)rider.Weight;
            info.AvatarUrl = rider.AvatarUrl;
            info.Ftp = (float)rider.Ftp;
            msg.Riders.Add(info);
        }

        protected virtual RiderRuntimeData GetRiderRuntimeData()
        {
            // SEND RUNTIME DATA
            RiderRuntimeData data = new RiderRuntimeData();
            var rider = routeTraining.MainRider;
            data.Id = rider.UserId;
            var cad = rider.GetCurrentValue(SydenorAttribute.Cadence);
            // A NaN cadence is sent as NaN, while a NaN power is sent as 0.
            data.Cadence = double.IsNaN(cad) ? float.NaN : (float)cad;
            var power = rider.GetCurrentValue(SydenorAttribute.Power);
            data.Power = double.IsNaN(power) ? 0 : (float)power;
            data.Time = 0; // online race overrides this
            data.Distance = (float)rider.RouteDistance;
            data.Speed = (float)rider.Speed;

            // Prepared takes priority over Paused, and Running is the fallback.
            if (routeTraining.IsPrepared)
            {
                data.Status = RiderStatus.Prepared;
            }
            else if (routeTraining.IsPaused)
            {
                data.Status = RiderStatus.Paused;
            }
            else
            {
                data.Status = RiderStatus.Running;
            }
            return data;
        }

        public void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            msg.RidersData.Add(GetRiderRuntimeData());
        }

        public virtual void UpdateRidersInfo(RidersInfoMessage msg)
        {
            // Set only on the first call, so it marks when rider info first arrived.
            if (infosUpdated == DateTime.MinValue)
            {
                infosUpdated = DateTime.UtcNow;
            }

            foreach (RiderInfo info in msg.Riders)
            {
                // Riders already present in the training are updated in place. Other ids, except
                // the main rider, are cached in riderInfos until their runtime data arrives.
                NetRider existingRider = routeTraining.GetNetRiderByUserID(info.Id);
                if (existingRider != null)
                {
                    existingRider.UpdateWithNetworkInfo(info);
                }
                else
                {
                    if (routeTraining.MainRider.UserId != info.Id) // this can't be main rider
                    {
                        if (this.riderInfos.ContainsKey(info.Id))
                        {
                            this.riderInfos[info.Id].UpdateWithNetworkInfo(info);
                        }
                        else
                        {
                            // Creates a NetRider bound to the current route and caches it under
                            // the info id.
                            var rider = this.riderInfos.ContainsKey(info.Id) ? this.riderInfos[info.Id] : new NetRider(info.Id, routeTraining.Route);
                            rider.UpdateWithNetworkInfo(info);
                            this.riderInfos.Add(info.Id, rider);
                        }
                    }
                }
            }
        }

        protected virtual void SetRuntimeDataForRealRider(RealRider realRider, RiderRuntimeData data)
        {
            // do nothing ..
        }

        protected virtual void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            netRider.UpdateWithNetworkData(data);
        }

        /// <summary>
        /// Returns true only for a non-Disconnected id that is not the main rider, not an existing
        /// net rider and not in riderInfos; the caller then asks for that rider's info.
        /// </summary>
        protected virtual bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            if (netRider != null) // this is info for net riders
            {
                // A Disconnected status for an existing net rider raises OnRiderDisconnected and
                // drops its cached info.
                if (data.Status == RiderStatus.Disconnected)
                {
                    var nrider = routeTraining.GetNetRiderByUserID(data.Id);
                    if (nrider != null)
                    {
                        if (OnRiderDisconnected != null) { OnRiderDisconnected(nrider); }
                        riderInfos.Remove(nrider.UserId);
                    }
                }
                else
                {
                    UpdateNetRiderWithData(netRider, data);
                }
            }
            else // this is info for real rider
            {
                var realrider = routeTraining.MainRider;
                if (data.Id == realrider.UserId)
                {
                    // The main rider's own echoed data only reaches the SetRuntimeDataForRealRider
                    // hook; the base version does nothing with it.
                    SetRuntimeDataForRealRider(realrider, data);
                }
                else
                {
                    if (data.Status != RiderStatus.Disconnected)
                    {
                        // info for new net rider
                        if (riderInfos.ContainsKey(data.Id))
                        {
                            var newNetRider = riderInfos[data.Id];
                            UpdateNetRiderWithData(newNetRider, data);

                            // OnRiderConnected is raised each time runtime data arrives for an id
                            // that is cached in riderInfos but is not yet a training net rider.
                            if (OnRiderConnected != null) { OnRiderConnected(newNetRider); }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public virtual void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            foreach (MPCommon.Messages.RiderRuntimeData data in msg.RidersData)
            {
                NetRider netRider = routeTraining.GetNetRiderByUserID(data.Id);
                // Ids for which UpdateDataForNetRider returns true are collected into
                // infoRequestMsg.
                if (UpdateDataForNetRider(netRider, data))
                {
                    infoRequestMsg.AddRiderId(data.Id);
                }
            }
        }
    }
}
