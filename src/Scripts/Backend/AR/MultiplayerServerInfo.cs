using System;

namespace Sydenor.Backend.AR
{
    // Where the race server of a route or an online race is (ApiOperationGetMultiplayerServerInfo).
    public class MultiplayerServerInfo
    {
        public DateTime LastRefreshed { get; set; }

        // "host:port" of the race server, the end point given to NetworkController
        public string ConnectionString { get; set; }
    }
}
