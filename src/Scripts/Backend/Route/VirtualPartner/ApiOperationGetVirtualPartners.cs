/*
 * Fetches a page of route records used as virtual partners from "/route/records". The route id,
 * limit and offset are always sent; the user name filter and sort order are added only when set.
 * Parsing is delegated to VirtualPartnerDataFactory.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.VirtualPartner
{
	public class ApiOperationGetVirtualPartners : ApiOperation<IReadOnlyList<VirtualPartnerData>>
	{
		int routeId;
		int limit;
		int offset;
		/// <summary>
		/// Must not be null; SetUpParameters reads it without a check.
		/// </summary>
		VirtualPartnerFilter filter;

		public ApiOperationGetVirtualPartners(int routeId, VirtualPartnerFilter filter, int limit, int offset)
		{
			this.routeId = routeId;
			this.filter = filter;
			this.offset = offset;
			this.limit = limit;
		}

		protected override string Uri => "/route/records";

		protected override void SetUpParameters(IDictionary<string, string> p)
		{
			p["routeid"] = routeId.ToString();
			// An empty or null user name sends no filter at all.
			if (!string.IsNullOrEmpty(filter.UserName))
				p["username"] = filter.UserName;

			// GetOrder gives a field name and direction, or null when no sort is requested, in
			// which case neither order parameter is sent.
			var o = filter.GetOrder();
			if (o != null)
			{
				p["orderby"] = o.Item1;
				p["orderdir"] = o.Item2;
			}

			p["limit"] = limit.ToString();
			p["offset"] = offset.ToString();
		}

		protected override IReadOnlyList<VirtualPartnerData> ParseResultArray(IList<object> json) =>
			VirtualPartnerDataFactory.ParseRouteRecords(json);

		/// <summary>
		/// A null response is passed on as a null array, leaving the result to ParseRouteRecords.
		/// </summary>
		protected override IReadOnlyList<VirtualPartnerData> ParseResult(object obj)
		{
			if (obj == null)
				return ParseResultArray(null);
			return base.ParseResult(obj);
		}
	}
}
