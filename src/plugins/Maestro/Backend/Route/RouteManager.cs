/*
 * Gives the app its route data by pairing a local DAO with API refreshes. Categories, per-category
 * route lists and route details each have a cache sync built from a DAO loader, an API refresh
 * method and a span. Each refresh method saves fresh data to the DAO and announces it on the event
 * aggregator. Search, split results, virtual partner lookup, rating, favourites and rider counts
 * call the API directly. Rating and favourite changes then force a detail refresh, so subscribers
 * see the new state.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using System.Threading.Tasks;

namespace Sydenor.Backend.Route
{
	public class RouteManager : IRouteManager
	{
		readonly IEventAggregator messenger = IoC.Get<IEventAggregator>();
		readonly CategoryDao categoryDao;
		readonly RouteDao routeDao;

		static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
		/// <summary>
		/// With AlwaysRefreshFromApi set, every span becomes one minute; otherwise categories use a
		/// day and details an hour.
		/// </summary>
		static readonly TimeSpan CategorySyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromDays(1);
		static readonly TimeSpan RouteSyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);

		readonly CacheSyncOne<IReadOnlyList<CategoryData>> categoryCacheSync;
		readonly CacheSync<int, IReadOnlyList<RouteInfoData>> infoCacheSync;
		readonly CacheSync<int, RouteDetailData> detailCacheSync;

		public RouteManager(int userId)
		{
			categoryDao = new CategoryDao("routes", userId);
			routeDao = new RouteDao(userId);

			categoryCacheSync = new CacheSyncOne<IReadOnlyList<CategoryData>>(
				categoryDao.LoadCategories,
				RefreshCategories,
				CategorySyncSpan);

			// Route lists per category share the category span of a day, not the hour used for
			// details.
			infoCacheSync = new CacheSync<int, IReadOnlyList<RouteInfoData>>(
				routeDao.LoadRoutesInfo,
				RefreshRoutesInfo,
				CategorySyncSpan);

			detailCacheSync = new CacheSync<int, RouteDetailData>(
				routeDao.LoadRouteDetail,
				RefreshRouteDetail,
				RouteSyncSpan);
		}

		#region IRouteManager Members

		public IReadOnlyList<CategoryData> GetCategories()
			=> categoryCacheSync.Get();

		public IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId)
			=> infoCacheSync.Get(categoryId);

		/// <summary>
		/// Reads straight from the DAO, bypassing the cache sync and any refresh.
		/// </summary>
		public RouteInfoData GetRouteInfo(int routeId)
			=> routeDao.LoadRouteInfo(routeId);

		public RouteDetailData GetRouteDetail(int routeId)
			=> detailCacheSync.Get(routeId);

		public async Task<RouteDetailData> GetFreshRouteDetailAsync(int routeId)
			=> await detailCacheSync.GetFreshAsync(routeId);

		/// <summary>
		/// Search results are neither cached nor saved.
		/// </summary>
		public Task<IReadOnlyList<RouteInfoData>> SearchRoutes(RouteSearchFilter filter) =>
			new ApiOperationGetRoutesList(filter).SendAsync();

		public Task<IReadOnlyList<RouteSplitResultData>> GetSplitResults(int id, bool currentFormula) =>
			new ApiOperationGetRouteSplitResults(id, currentFormula).SendAsync();


		public Task<IReadOnlyList<VirtualPartnerData>> GetVirtualPartners(int id,
			VirtualPartnerFilter filter, int limit, int offset)
			=> new ApiOperationGetVirtualPartners(id, filter, limit, offset).SendAsync();

		public IReadOnlyList<VirtualPartnerData> LoadChosenVirtualPartners(int id)
			=> routeDao.LoadVirtualPartners(id);

		public void SaveChosenVirtualPartners(int id, IList<VirtualPartnerData> vps)
			=> routeDao.SaveVirtualPartners(id, vps);

		#endregion

		/// <summary>
		/// Saves and publishes only a non-null result; the null is still returned to the cache
		/// sync.
		/// </summary>
		async Task<IReadOnlyList<CategoryData>> RefreshCategories()
		{
			var categories = await new ApiOperationGetRouteCategories().SendAsync().ConfigureAwait(false);
			if (categories != null)
			{
				categoryDao.SaveCategories(categories);
				// ConfigureAwait(false) means this may run off the calling thread, and
				// PublishOnCurrentThread runs handlers on that thread.
				messenger.PublishOnCurrentThread(new RouteCategoriesRefreshedMessage(categories));
			}

			return categories;
		}

		async Task<IReadOnlyList<RouteInfoData>> RefreshRoutesInfo(int categoryId)
		{
			var routes = await new ApiOperationGetRoutesList(categoryId).SendAsync().ConfigureAwait(false);
			if (routes != null)
			{
				routeDao.SaveRoutesInfo(categoryId, routes);
				messenger.PublishOnCurrentThread(new RoutesInfoRefreshedMessage(categoryId, routes));
			}

			return routes;
		}

		/// <summary>
		/// Unlike the other refresh methods, publishes the message even when the fetch gives null,
		/// so listeners also learn of a failed refresh.
		/// </summary>
		async Task<RouteDetailData> RefreshRouteDetail(int routeId)
		{
			var detail = await new ApiOperationGetRouteDetail(routeId).SendAsync().ConfigureAwait(false);
			if (detail != null)
			{
				routeDao.SaveRouteDetail(routeId, detail);
			}

			messenger.PublishOnCurrentThread(new RouteDetailRefreshedMessage(routeId, detail));
			return detail;
		}

		/// <summary>
		/// Returns void, so callers cannot await the rating or observe its result; the detail is
		/// refetched after the rating request completes.
		/// </summary>
		public async void RateRoute(int routeId, int rating)
		{
			await new ApiOperationRateRoute(routeId, rating).SendAsync().ConfigureAwait(false);
			await RefreshRouteDetail(routeId);
		}

		public void AddToFavourites(int routeId)
		{
			SetFavouriteRoute(routeId, OperationFavouriteType.Add);
		}

		public void RemoveFromFavourites(int routeId)
		{
			SetFavouriteRoute(routeId, OperationFavouriteType.Remove);
		}

		/// <summary>
		/// Runs the favourite request, then refreshes the route detail, then the categories, in
		/// that order and one after another.
		/// </summary>
		async void SetFavouriteRoute(int routeId, OperationFavouriteType type)
		{
			await new ApiOperationFavourite(routeId, type).SendAsync().ConfigureAwait(false);
			await RefreshRouteDetail(routeId);
			await RefreshCategories();
		}

		public async Task<int> GetLiveRidersCount(int routeId) =>
			await new ApiOperationRidersCount(routeId).SendAsync().ConfigureAwait(false);
	}
}
