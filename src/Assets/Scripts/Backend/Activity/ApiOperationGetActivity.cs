using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// An imported activity of any user (e.g. the ride of a virtual partner) with its timeseries.
    /// </summary>
    public class ApiOperationGetActivity : ApiOperation<ActivityApiData>
    {
        private readonly int id;

        public ApiOperationGetActivity(int id)
        {
            this.id = id;
        }

        protected override string Uri => "/workout/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["workoutid"] = id.ToString();
        }

        protected override ActivityApiData ParseResultObject(IDictionary<string, object> json)
        {
            return ActivityDataFactory.ParseVirtualPartnerActivity(json);
        }
    }
}
