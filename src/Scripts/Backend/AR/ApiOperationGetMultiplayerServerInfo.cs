/*
 * Requests multiplayer server info from /multiplayer/server, optionally narrowed by route and race
 * ids, and turns the reply into a MultiplayerServerInfo holding the connection string and the
 * local time it was parsed.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.AR
{
    public class ApiOperationGetMultiplayerServerInfo : ApiOperation<MultiplayerServerInfo>
    {
        protected override string Uri => "/multiplayer/server";

        private readonly int routeId;
        private readonly int raceId;
        
        public ApiOperationGetMultiplayerServerInfo(int routeId = 0, int raceId = 0)
        {
            this.routeId = routeId;
            this.raceId = raceId;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Ids of zero or below are left out of the query, so the default constructor sends no
            // filter.
            if (routeId > 0) p["routeid"] = routeId.ToString();
            
            if (raceId > 0) p["raceid"] = raceId.ToString();
        }
        
        protected override MultiplayerServerInfo ParseResultObject(IDictionary<string, object> json)
        {
            return new MultiplayerServerInfo
            {
                LastRefreshed = DateTimeUtils.Now,
                ConnectionString = JsonConvertor.GetString(json, "connectionstring")
            };
        }
    }
}
