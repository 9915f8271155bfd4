/*
 * Reuses the register operation's URI and parameters, including an optional Password, but sends
 * them as an HTTP DELETE.
 */
using System.Net.Http;

namespace Sydenor.Backend.OnlineRace
{
    // Api operation, unregister user for online race
    public class ApiOperationOnlineRaceUnregister : ApiOperationOnlineRaceRegister
    {
        public ApiOperationOnlineRaceUnregister(int raceId) : base(raceId)
        {
        }

        protected override HttpMethod HttpMethod { get { return HttpMethod.Delete; } }
    }
}
