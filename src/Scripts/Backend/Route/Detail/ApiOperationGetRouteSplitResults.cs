/*
 * Requests split results for one route from "/route/split/results" and parses them with
 * RouteDataFactory, passing the route id and a formula flag as query parameters.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
	public class ApiOperationGetRouteSplitResults : ApiOperation<IReadOnlyList<RouteSplitResultData>>
	{
		int routeId;
		bool currentFormula;

		public ApiOperationGetRouteSplitResults(int routeId, bool currentFormula)
		{
			this.routeId = routeId;
			this.currentFormula = currentFormula;
		}

		protected override string Uri { get => "/route/split/results"; }

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["routeid"] = routeId.ToString();
			// The flag is sent as "1" for true and "-1" for false.
			p["currentformula"] = currentFormula? "1" : "-1";
		}

		protected override IReadOnlyList<RouteSplitResultData> ParseResultArray(IList<object> json) =>
			RouteDataFactory.ParseSplitResults(json);

		/// <summary>
		/// A null response is parsed as one empty object instead of returning null, so callers get
		/// a parsed list built from default values.
		/// </summary>
		protected override IReadOnlyList<RouteSplitResultData> ParseResult(object obj)
		{
			if (obj == null)
				return ParseResultArray(new List<object> { new Dictionary<string, object>() });
			return base.ParseResult(obj);
		}
	}
}
