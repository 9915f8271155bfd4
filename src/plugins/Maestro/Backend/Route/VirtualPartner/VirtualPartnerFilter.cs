using System;

namespace Sydenor.Backend.Route.VirtualPartner
{
	/// <summary>
	/// Describes the user name filter and sort for virtual partner queries.
	/// </summary>
	public class VirtualPartnerFilter
	{
		public string UserName { get; set; }

		public bool? SortUserName { get; set; }
		public bool? SortDuration { get; set; }

		/// <summary>
		/// Sorting by user name wins over duration when both are set; true means ascending. Null
		/// means no ordering parameters are sent.
		/// </summary>
		internal Tuple<string, string> GetOrder()
		{
			if (SortUserName != null)
				return Tuple.Create("username", GetOrderDir((bool)SortUserName));
			if (SortDuration != null)
				return Tuple.Create("duration", GetOrderDir((bool)SortDuration));
			return null;
		}

		internal string GetOrderDir(bool asc)
			=> asc ? "asc" : "desc";
	}
}
