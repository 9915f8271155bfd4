/*
 * Fetches one online race together with its riders. SetUpParameters sends the race id as "raceid",
 * and the object result goes to ParseOnlineRaceDetail, which expects the race under "onlinerace"
 * plus a "racers" array.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.OnlineRace
{
    // Api operation, get online race detail for specified race id
    public class ApiOperationGetOnlineRaceDetail : ApiOperation<OnlineRaceData>
    {
        private readonly int id;

        public ApiOperationGetOnlineRaceDetail(int id)
        {
            this.id = id;
        }

        protected override string Uri { get { return "/multiplayer/onlinerace/detail"; } }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["raceid"] = this.id.ToString();
        }

        protected override OnlineRaceData ParseResultObject(IDictionary<string, object> json)
        {
            return OnlineRaceDataFactory.ParseOnlineRaceDetail(json);
        }
    }
}
