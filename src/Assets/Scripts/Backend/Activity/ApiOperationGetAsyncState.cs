using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Activity.AsyncState
{
    /// <summary>
    /// The state of a server-side asynchronous job (e.g. an activity import) by its id. An unknown job is answered
    /// with no id.
    /// </summary>
    public class ApiOperationGetAsyncState : ApiOperation<ApiAsyncStateData>
    {
        private readonly string id;

        public ApiOperationGetAsyncState(string id)
        {
            this.id = id;
        }

        protected override string Uri => "/async/state";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["id"] = id;
        }

        protected override ApiAsyncStateData ParseResultObject(IDictionary<string, object> json)
        {
            return new ApiAsyncStateData
            {
                Id = JsonConvertor.GetString(json, "id"),
                State = (ApiAsyncState) JsonConvertor.GetInt(json, "state"),
                StateDetail = JsonConvertor.GetString(json, "statedetail"),
                ActivityId = JsonConvertor.GetInt(json, "workoutid"),
            };
        }
    }
}
