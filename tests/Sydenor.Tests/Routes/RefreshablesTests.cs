/*
 * Tests Refreshables with Counter fakes that log their name on each refresh and can be set to
 * fail. Three are registered and Run is called twice. The log must show registration order on each
 * pass, with the failing one logged only on the first pass. That proves a failure does not stop
 * the rest of a pass and that the failing one is dropped for later passes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Refreshing;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>The refresh of the lists (routes, challenges, races…) that the RefreshManager runs.</summary>
    public class RefreshablesTests
    {
        private sealed class Counter : IRefreshable
        {
            private readonly List<string> log;
            private readonly string name;
            public bool Fail;

            public Counter(List<string> log, string name)
            {
                this.log = log;
                this.name = name;
            }

            public Task RefreshAsync()
            {
                log.Add(name);
                // A failure is returned as a faulted task rather than thrown, so it surfaces only
                // when Run awaits the refresh.
                return Fail ? Task.FromException(new InvalidOperationException("offline")) : Task.CompletedTask;
            }
        }

        [Fact]
        public async Task Run_RefreshesEachInTurn_AndDropsOneThatFails()
        {
            var log = new List<string>();
            var refreshables = new Refreshables();
            refreshables.Register(new Counter(log, "routes"));
            refreshables.Register(new Counter(log, "challenges") { Fail = true });
            refreshables.Register(new Counter(log, "races"));

            await refreshables.Run();
            await refreshables.Run();

            // First pass: all three. Second pass: the same without "challenges".
            Assert.Equal(new[] { "routes", "challenges", "races", "routes", "races" }, log);
        }
    }
}
