/*
 * Fetches the list of online races without setting any parameters. The response is expected as a
 * JSON array, which ParseResultArray converts element by element through
 * OnlineRaceDataFactory.ParseOnlineRaces.
 */
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.OnlineRace
{
    // Api operation, get list of online races from the server
    public class ApiOperationGetOnlineRacesList : ApiOperation<List<OnlineRaceData>>
    {
        protected override string Uri { get { return "/multiplayer/onlinerace/list"; } }

        protected override List<OnlineRaceData> ParseResultArray(IList<object> json)
        {
			return OnlineRaceDataFactory.ParseOnlineRaces(json);
        }
    }
}
