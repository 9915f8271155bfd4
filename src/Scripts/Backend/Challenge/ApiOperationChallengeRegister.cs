/*
 * Signs the user up for one challenge by POSTing its id as "challengeid" to /challenges/register;
 * no result object is parsed.
 */
using System.Collections.Generic;
using System.Net.Http;
using AiUnity.NLog.Core;
using Sydenor.Backend.Api;
using PeldaRia.Logging;

namespace Sydenor.Backend.Challenge
{
    public class ApiOperationChallengeRegister : ApiOperation
    {
        private int id;
        protected override string Uri => "/challenges/register";
        protected override HttpMethod HttpMethod => HttpMethod.Post;

        public ApiOperationChallengeRegister(int id)
        {
            this.id = id;
        }
        
        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The id is sent exactly as given, including zero.
            p["challengeid"] = id.ToString();
        }
    }
}
