/*
 * Sends a POST that registers for the race given by id. It always sends "raceid" and adds
 * "password" only when Password is non-null. The id field is protected so the unregister subclass
 * can reuse the same parameters.
 */
using Sydenor.Backend.Api;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.OnlineRace
{
    // Api operation, register user for online race
    public class ApiOperationOnlineRaceRegister : ApiOperation
    {
        protected readonly int id;

        // Password for the online race, null means don't specify
        public string Password;

        public ApiOperationOnlineRaceRegister(int id)
        {
            this.id = id;
        }

        protected override string Uri { get { return "/multiplayer/onlinerace/register"; } }

        protected override HttpMethod HttpMethod { get { return HttpMethod.Post; } }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["raceid"] = this.id.ToString();
            // Only null leaves the key out. An empty string is still sent as a password.
            if (this.Password != null)
            {
                p["password"] = this.Password;
            }
        }
    }
}
