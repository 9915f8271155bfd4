/*
 * Tests RouteManager against the StandIn server through the LoggedIn fixture. GetCategories,
 * AddToFavourites, RemoveFromFavourites and RateRoute are not awaited; their results arrive as
 * published messages, so the test waits with WaitForAsync. Where an earlier message of the same
 * type could match, it passes the PublishedCount taken before the call. Search, detail, virtual
 * partner, split and live rider calls are awaited directly. The expected ids, names and counts
 * come from the server's data files.
 */
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Xunit;

namespace Sydenor.Tests.Routes.Managers
{
    /// <summary>The routes (dashboard list, change route screen, route detail, virtual partners) through the RouteManager
    /// and the API stand-in.</summary>
    [Collection("IoC")]
    public class RouteManagerTests
    {
        [Fact]
        public async Task Categories_AreFetchedOnce_ThenGivenFromTheStorage()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);

            // The return value of this first call is ignored; the fetched categories arrive in
            // RouteCategoriesRefreshedMessage, and the later synchronous calls are expected to
            // return that stored list of four.
            manager.GetCategories();
            var refreshed = await context.WaitForAsync<RouteCategoriesRefreshedMessage>();

            Assert.Equal(new[] { "Mountains", "Flat and rolling", "New routes", "Favourites" }, refreshed.Categories.Select(c => c.Name));
            Assert.Equal(4, manager.GetCategories().Count);
            // Picture URLs are expected to be absolute, starting with the server's own address.
            Assert.StartsWith(context.Server.Url, manager.GetCategories()[0].PictureUrl);
        }

        [Fact]
        public async Task SearchRoutes_FiltersByCategoryAndByAPartOfTheName()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);

            // Local helper that turns one search into its route ids, so each filter case fits on
            // one line.
            async Task<int[]> Ids(int category, string name) =>
                (await manager.SearchRoutes(new RouteSearchFilter { CategoryId = category, Name = name })).Select(r => r.Id).ToArray();

            // CategoryId 0 applies no category filter. The name is matched as a case-insensitive
            // part of the route name, so "LAKE" finds route 2. When both filters are set, a route
            // must pass both: category 3 with "lake" gives nothing.
            Assert.Equal(new[] { 2, 3 }, await Ids(2, null));
            Assert.Equal(new[] { 2 }, await Ids(0, "LAKE"));
            Assert.Equal(new[] { 4 }, await Ids(1, "col"));
            Assert.Empty(await Ids(3, "lake"));
        }

        [Fact]
        public async Task RouteDetail_HasTheGeometryVideoPointsAndOnlyTheSplitsOfItsPoints()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);

            RouteDetailData detail = await manager.GetFreshRouteDetailAsync(1);

            Assert.Equal(25, detail.Geometry.Count);
            // The last geometry point's distance must equal the route length, rounded to one
            // decimal place.
            Assert.Equal(detail.RouteInfo.Length, detail.Geometry.Last().Distance, 1);
            Assert.Equal(915, detail.Geometry[0].Altitude, 0);
            Assert.NotEmpty(detail.VideoPoints);
            Assert.Equal(new[] { "Gomagoi", "Trafoi" }, detail.Splits.Select(s => s.Name));
            Assert.Equal(new[] { 480, 720, 1080 }, detail.RouteInfo.Videos.Select(v => v.Quality));
            Assert.All(detail.RouteInfo.Videos, v => Assert.True(v.Size > 0));
            // Read synchronously after the fresh fetch, so it must return the same 25-point detail
            // already held by the manager.
            Assert.Equal(25, manager.GetRouteDetail(1).Geometry.Count);
        }

        [Fact]
        public async Task Favourites_AddAndRemoveTheRouteFromTheFavouritesCategory()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);
            async Task<int[]> Favourites() =>
                (await manager.SearchRoutes(new RouteSearchFilter { CategoryId = 4 })).Select(r => r.Id).ToArray();

            // The count is taken before the call, so category or detail messages published earlier
            // cannot satisfy the waits.
            int count = context.PublishedCount;
            manager.AddToFavourites(3);
            // Adding a favourite is expected to publish both a detail refresh and a categories
            // refresh, and both are awaited before category 4 (favourites) is searched.
            var detail = await context.WaitForAsync<RouteDetailRefreshedMessage>(count);
            await context.WaitForAsync<RouteCategoriesRefreshedMessage>(count);

            Assert.True(detail.RouteDetail.RouteInfo.IsFavourite);
            Assert.Equal(new[] { 3 }, await Favourites());

            count = context.PublishedCount;
            manager.RemoveFromFavourites(3);
            await context.WaitForAsync<RouteCategoriesRefreshedMessage>(count);

            Assert.Empty(await Favourites());
        }

        [Fact]
        public async Task RateRoute_CountsTheUsersRatingInTheRoutes()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);

            // RateRoute returns nothing to await; the new rating is read from the
            // RouteDetailRefreshedMessage it triggers.
            manager.RateRoute(4, 5);
            var refreshed = await context.WaitForAsync<RouteDetailRefreshedMessage>();

            Assert.Equal(4, refreshed.RouteId);
            Assert.Equal(5, refreshed.RouteDetail.RouteInfo.Rating);
        }

        [Fact]
        public async Task VirtualPartners_AreFilteredByNameOrderedAndPaged()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);

            // Page size 3 at offsets 0 and 3. The order is checked inside the first page and
            // across the page boundary.
            var byTime = await manager.GetVirtualPartners(1, new VirtualPartnerFilter { SortDuration = true }, 3, 0);
            var nextPage = await manager.GetVirtualPartners(1, new VirtualPartnerFilter { SortDuration = true }, 3, 3);
            // "a." matches part of the user name. SortUserName = false is expected to give
            // descending names: gina.road, eva.watts, carla.sprint.
            var byName = await manager.GetVirtualPartners(1, new VirtualPartnerFilter { UserName = "a.", SortUserName = false }, 10, 0);

            Assert.Equal(3, byTime.Count);
            Assert.True(byTime.Zip(byTime.Skip(1), (a, b) => a.Duration <= b.Duration).All(x => x));
            Assert.True(byTime.Last().Duration <= nextPage.First().Duration);
            Assert.Equal(new[] { "gina.road", "eva.watts", "carla.sprint" }, byName.Select(p => p.UserName));
            // Expected value 290 × 0.8 / 60 ≈ 3.867, compared to three decimal places.
            Assert.Equal(290 * 0.8 / 60, byName.Last().AveragePowerPerKg, 3);
        }

        [Fact]
        public async Task SplitResultsAndLiveRiders_AreTheRoutes()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new RouteManager(LoggedIn.UserId);

            var splits = await manager.GetSplitResults(1, true);

            Assert.Equal(2, splits.Count);
            // Positions in the first split come back in ascending order.
            Assert.Equal(new[] { 1, 2, 3 }, splits[0].UserResults.Select(u => u.Position));
            Assert.Equal(3, await manager.GetLiveRidersCount(1));
            // A route without live riders gives 0 rather than an error.
            Assert.Equal(0, await manager.GetLiveRidersCount(4));
        }
    }
}
