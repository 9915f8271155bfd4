/*
 * Tests OnlineRaceManager against a logged-in StandIn server. Each test starts its own LoggedIn
 * context and a manager for its user, refreshes the race list, then exercises one path. The
 * expected race ids, states and racer names come from the server's data files: five races, with
 * race 2 password-protected, race 3 full and race 4 started. The IoC collection keeps these tests
 * from running at the same time as the other classes in that collection, which replace the global
 * IoC resolver.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.OnlineRace;
using Xunit;

namespace Sydenor.Tests.Routes.Managers
{
    /// <summary>The online races list, detail, register (password, full race) and unregister through the
    /// OnlineRaceManager and the API stand-in.</summary>
    [Collection("IoC")]
    public class OnlineRaceManagerTests
    {
        [Fact]
        public async Task Races_AreListedWithTheirState_AndTheDetailHasTheRacers()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new OnlineRaceManager(LoggedIn.UserId);

            // The refresh reports success as a bool instead of throwing; the last test relies on
            // it returning false once the server is gone.
            Assert.True(await manager.RefreshOnlineRacesFromApi());
            var detail = await manager.GetOnlineRaceDetailFromApi(1);

            Assert.Equal(5, manager.OnlineRaces.Count);
            Assert.True(manager.GetOnlineRace(2).PasswordRequired);
            Assert.Equal(OnlineRaceStatus.Entering, manager.GetOnlineRace(3).Status);
            Assert.True(manager.GetOnlineRace(1).StartTimeUtc > DateTime.UtcNow);
            Assert.Equal(new[] { "carla.sprint", "dan.tempo" }, detail.Racers.Select(r => r.Name));
        }

        [Fact]
        public async Task Register_ChecksThePassword_AndUnregisterTakesTheUserOff()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new OnlineRaceManager(LoggedIn.UserId);
            await manager.RefreshOnlineRacesFromApi();

            // A wrong password surfaces as ApiErrorException carrying the server's message, and
            // the manager's local race must still show the user as not registered.
            var wrong = await Assert.ThrowsAsync<ApiErrorException>(() => manager.Register(2, "guess"));
            Assert.Equal("Wrong password.", wrong.Message);
            Assert.False(manager.GetOnlineRace(2).IsUserRegistered(LoggedIn.UserId));

            await manager.Register(2, "lake");
            Assert.True(manager.GetOnlineRace(2).IsUserRegistered(LoggedIn.UserId));
            Assert.Contains((await manager.GetOnlineRaceDetailFromApi(2)).Racers, r => r.UserId == LoggedIn.UserId);

            // Registration is checked twice after unregistering: first in the manager's local copy
            // right away, then after a fresh refresh, so both the local update and the server
            // state are covered.
            await manager.Unregister(2);
            Assert.False(manager.GetOnlineRace(2).IsUserRegistered(LoggedIn.UserId));
            await manager.RefreshOnlineRacesFromApi();
            Assert.False(manager.GetOnlineRace(2).IsUserRegistered(LoggedIn.UserId));
        }

        [Fact]
        public async Task FullOrStartedRace_OrNoServer_IsRefused()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new OnlineRaceManager(LoggedIn.UserId);
            await manager.RefreshOnlineRacesFromApi();

            // Refusals are told apart by the error's Code, not its message text.
            Assert.Equal("race_full", (await Assert.ThrowsAsync<ApiErrorException>(() => manager.Register(3))).Code);
            Assert.Equal("race_started", (await Assert.ThrowsAsync<ApiErrorException>(() => manager.Register(4))).Code);
            // Disposing cancels the server's run loop; the 100 ms delay gives it time to stop
            // before the refresh is expected to fail.
            context.Server.Dispose();
            await Task.Delay(100);
            Assert.False(await manager.RefreshOnlineRacesFromApi());
        }
    }
}
