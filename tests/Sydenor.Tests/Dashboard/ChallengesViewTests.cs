/*
 * Shows the desktop challenges view against a logged-in context and checks its pages and join
 * button. Show binds the player loop to the test thread and logs in. It then routes IoC through a
 * dictionary holding a new EventAggregator and a ChallengeManager, falling back to the previous
 * resolver for other types. The manager's challenges are fetched before the view is created, and
 * the test runs frames until the view has paged them. Dispose destroys the UI root, runs one frame
 * so the destruction takes effect, then ends the login context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Challenge;
using Sydenor.Tests.Routes.Managers;
using Sydenor.UI.Dashboard.Challenge;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.Dashboard
{
    /// <summary>The dashboard's challenges against the API stand-in: the running ones first, the planned ones
    /// starting within 30 days, none finished; joining one.</summary>
    [Collection("IoC")]
    public sealed class ChallengesViewTests : IDisposable
    {
        private readonly GameObject root = new GameObject("UI");
        private LoggedIn context;

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
            context?.Dispose();
        }

        private ChallengesViewDesktop Show()
        {
            PlayerLoop.BindToCurrentThread();
            // Run with Task.Run and waited on, so the login's continuations do not need the test
            // thread, which blocks here.
            context = Task.Run(() => LoggedIn.StartAsync()).GetAwaiter().GetResult();
            Sydenor.Backend.Http.MediaCache.Init();
            var inner = IoC.GetInstance;
            var services = new Dictionary<Type, object> { { typeof(IEventAggregator), new EventAggregator() } };
            // Types in the dictionary win; every other type goes to the resolver that was set
            // before.
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : inner(type, key);
            var manager = new ChallengeManager(LoggedIn.UserId);
            services[typeof(IChallengeManager)] = manager;
            // Fetched up front, in the same way as the login, so the view starts with the
            // manager's challenges already loaded.
            Task.Run(() => manager.GetFreshChallengesAsync()).GetAwaiter().GetResult();

            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            var view = UIRect.Create<ChallengesViewDesktop>(root.transform);
            // Gives the view a size to lay its pages out in.
            view.Size = new Vector2(447, 224);
            return view;
        }

        private static ChallengeView Page(ChallengesViewDesktop view, int index) => (ChallengeView)view.PageView.GetPage(index);

        [Fact]
        public void RunningAndComingChallengesAreShown_AndOneIsJoined()
        {
            var view = Show();
            RunFramesUntil(() => view.PageView.PageCount == 2);
            // Ids 1 then 2: the running challenge is paged before the planned one.
            Assert.Equal(new[] { 1, 2 }, Enumerable.Range(0, 2).Select(i => Page(view, i).ChallengeId));

            var stelvio = Page(view, 1);
            Assert.True(stelvio.JoinButton.gameObject.activeSelf);
            stelvio.JoinButton.OnClick.Invoke();
            // Joining completes over later frames. Afterwards the button is hidden and an active
            // label reads "You are registered".
            RunFramesUntil(() => !Page(view, 1).JoinButton.gameObject.activeSelf);
            Assert.Contains(Page(view, 1).GetComponentsInChildren<UILabel>(), l => l.Text == "You are registered" && l.gameObject.activeSelf);
        }
    }
}
