/*
 * Runs ChallengeManager against a logged-in API context from LoggedIn.StartAsync, which each test
 * disposes at its end. GetFreshChallengesAsync fetches the list, and the cached GetChallenges is
 * read only after ChallengesRefreshedMessage has been awaited. Register signs the user up, and a
 * later fetch shows the change.
 */
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Challenge;
using Xunit;

namespace Sydenor.Tests.Routes.Managers
{
    /// <summary>The challenges list, detail and join through the ChallengeManager and the API stand-in.</summary>
    [Collection("IoC")]
    public class ChallengeManagerTests
    {
        [Fact]
        public async Task Challenges_LeaveOutThoseFinishedWithoutTheUser()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new ChallengeManager(LoggedIn.UserId);

            var challenges = await manager.GetFreshChallengesAsync();

            // Ids 1 to 3 come back, while 4, which Register later refuses as finished, is absent.
            // The third challenge is finished but completed by the user, so it is kept.
            Assert.Equal(new[] { 1, 2, 3 }, challenges.Select(c => c.Id));
            Assert.Equal(ChallengeStatus.Finished, challenges[2].Status);
            Assert.True(challenges[2].IsCompleted);
            Assert.True(challenges[0].DateFrom < challenges[0].DateTo);
            // The cached list is read only after the refresh message, so its count reflects the
            // fetch.
            await context.WaitForAsync<ChallengesRefreshedMessage>();
            Assert.Equal(3, manager.GetChallenges().Count);
        }

        [Fact]
        public async Task Register_SignsTheUserUp_ButNotForAFinishedChallenge()
        {
            using var context = await LoggedIn.StartAsync();
            var manager = new ChallengeManager(LoggedIn.UserId);
            await manager.GetFreshChallengesAsync();

            await manager.Register(2);
            // The list is fetched again after Register, and the sign-up shows in that new fetch.
            var challenge = (await manager.GetFreshChallengesAsync()).Single(c => c.Id == 2);

            Assert.True(challenge.IsSigned);
            Assert.Equal(13, challenge.RacersCount);
            // A refused registration surfaces as ApiErrorException carrying the server's error
            // code.
            var e = await Assert.ThrowsAsync<ApiErrorException>(() => manager.Register(4));
            Assert.Equal("challenge_finished", e.Code);
        }
    }
}
