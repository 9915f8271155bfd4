/*
 * Declares the route services used by the rest of the app: categories and route summaries by
 * category, route detail from cache or fresh from the API, search, split results, virtual partners
 * found online or stored locally, rating, favourites and the live rider count. Synchronous members
 * return data already available, while Task-returning members wait on network requests.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.VirtualPartner;
using System.Threading.Tasks;

namespace Sydenor.Backend.Route
{
	/// <summary>
	/// Selects whether the favourite request adds or removes the route.
	/// </summary>
	public enum OperationFavouriteType
	{
		Add,
		Remove
	}

	public interface IRouteManager
	{
		IReadOnlyList<CategoryData> GetCategories();
		IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId);
		RouteInfoData GetRouteInfo(int routeId);
		RouteDetailData GetRouteDetail(int routeId);
		/// <summary>
		/// Unlike GetRouteDetail, waits for a fresh copy of the detail.
		/// </summary>
		Task<RouteDetailData> GetFreshRouteDetailAsync(int routeId);
		Task<IReadOnlyList<RouteInfoData>> SearchRoutes(RouteSearchFilter filter);

		Task<IReadOnlyList<RouteSplitResultData>> GetSplitResults(int id, bool currentFormula);

		Task<IReadOnlyList<VirtualPartnerData>> GetVirtualPartners(int id, VirtualPartnerFilter filter, int limit, int offset);
		/// <summary>
		/// Reads and writes the partners chosen for a route, stored locally per route id.
		/// </summary>
		IReadOnlyList<VirtualPartnerData> LoadChosenVirtualPartners(int id);
		void SaveChosenVirtualPartners(int id, IList<VirtualPartnerData> vps);
		void RateRoute(int routeId, int rating);
		void AddToFavourites(int routeId);
		void RemoveFromFavourites(int routeId);
		Task<int> GetLiveRidersCount(int routeId);
	}
}
