/*
 * Fetches one route's full detail by id and parses it with RouteDataFactory.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
	public class ApiOperationGetRouteDetail : ApiOperation<RouteDetailData>
	{
		int routeId;

		public ApiOperationGetRouteDetail(int routeId)
		{
			this.routeId = routeId;
		}

		protected override string Uri { get => "routes/" + routeId; }

		/// <summary>
		/// Any response that is not a JSON object becomes a null dictionary, so ParseDetail returns
		/// null.
		/// </summary>
		protected override RouteDetailData ParseResult(object obj) => RouteDataFactory.ParseDetail(obj as System.Collections.Generic.IDictionary<string, object>);
	}
}
