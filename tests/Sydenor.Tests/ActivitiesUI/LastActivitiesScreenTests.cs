using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Activity;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Activity;
using Sydenor.UI.Menu.Activity;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.ActivitiesUI
{
    /// <summary>
    /// The last activities screen pushed on the app's ScreensController in the engine stand-in, over an activity manager
    /// holding the activities not uploaded yet.
    /// </summary>
    [Collection("IoC")]
    public sealed class LastActivitiesScreenTests : IDisposable
    {
        private readonly GameObject root = new GameObject("UI");
        private readonly ScreensController screens;
        private readonly EventAggregator messenger = new EventAggregator();
        private readonly FakeActivityManager activities = new FakeActivityManager();

        public LastActivitiesScreenTests()
        {
            var users = new FakeUserManager(new UserData { Username = "anna@example.com", UnitSystem = UnitSystem.Metric });
            IoC.GetInstance = (type, key) =>
                type == typeof(IEventAggregator) ? messenger : type == typeof(IActivityManager) ? activities : type == typeof(IUserManager) ? users : (object)null;
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            screens = root.AddComponent<ScreensController>();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
        }

        private LastActivitiesScreenBase Open(LastActivitiesScreenBase screen = null)
        {
            screen = screen ?? UIScreen.CreateScreen<LastActivitiesScreenBase, LastActivitiesScreenDesktop, LastActivitiesScreenMobile, LastActivitiesScreenAppleTv>();
            screens.Push(screen);
            for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
            return screen;
        }

        private static ActivityData Activity(int localId, string name, int daysAgo, ActivityImportState? state) => new ActivityData
        {
            LocalId = localId, Name = name, StartTimeUtc = new DateTime(2026, 5, 20, 8, 30, 0, DateTimeKind.Utc).AddDays(-daysAgo),
            TotalTime = 3725, Distance = 25340, Import = state == null ? null : new ActivityImportData { Id = "job" + localId, State = state.Value }
        };

        /// <summary>Each listed activity's texts, top to bottom: its labels and its visible buttons.</summary>
        private static List<string> Rows(LastActivitiesScreenBase screen) => screen.GetComponentsInChildren<ActivityView>()
            .OrderBy(v => v.Position.y)
            .Select(v => string.Join(" | ", v.GetComponentsInChildren<UILabel>().Select(l => l.Text)))
            .ToList();

        private static string Date(int daysAgo)
        {
            var start = new DateTime(2026, 5, 20, 8, 30, 0, DateTimeKind.Utc).AddDays(-daysAgo).ToLocalTime();
            return start.ToShortDateString() + " " + start.ToShortTimeString();
        }

        [Fact]
        public void ActivitiesAreListedNewestFirst_WithTheirValues_AndTheButtonsOfThoseNotUploading()
        {
            activities.List.Add(Activity(1, "Passo Stelvio", 3, ActivityImportState.Error));
            activities.List.Add(Activity(2, "", 0, null));
            activities.List.Add(Activity(3, "Mont Ventoux", 1, ActivityImportState.Importing));

            var screen = Open();

            Assert.Equal(new[]
            {
                Date(0) + " | Free ride | 1:02:05 | 25.34 km | Waiting for upload | Upload again | Delete",
                Date(1) + " | Mont Ventoux | 1:02:05 | 25.34 km | Uploading…",
                Date(3) + " | Passo Stelvio | 1:02:05 | 25.34 km | Upload failed | Upload again | Delete"
            }, Rows(screen));
            Assert.Null(screen.GetComponentsInChildren<UIButton>().FirstOrDefault(b => b.name == "trainingDiaryButton"));
        }

        [Fact]
        public void AnActivityUploadedAgainShowsAsUploading_ThenAsTheServerAnswers()
        {
            var failed = Activity(1, "Passo Stelvio", 0, ActivityImportState.Error);
            activities.List.Add(failed);
            var screen = Open();

            screen.GetComponentsInChildren<UIButton>().Single(b => b.name == "uploadAgainButton").OnClick.Invoke();

            Assert.Equal(new[] { failed }, activities.Imported);
            Assert.Equal(new[] { Date(0) + " | Passo Stelvio | 1:02:05 | 25.34 km | Uploading…" }, Rows(screen));

            messenger.PublishOnUIThread(new ActivityImportRefreshedMessage(1, 0, new ActivityImportData { Id = "job1", State = ActivityImportState.Error }));
            PlayerLoop.RunFrame();
            Assert.Equal(new[] { Date(0) + " | Passo Stelvio | 1:02:05 | 25.34 km | Upload failed | Upload again | Delete" }, Rows(screen));
        }

        [Fact]
        public void ADeletedActivityLeavesTheList_AndWithoutActivitiesTheTrainingDiaryIsOffered()
        {
            activities.List.Add(Activity(1, "Passo Stelvio", 0, null));
            var screen = Open();

            screen.GetComponentsInChildren<UIButton>().Single(b => b.name == "deleteButton").OnClick.Invoke();
            PlayerLoop.RunFrame();

            Assert.Empty(activities.List);
            Assert.Empty(Rows(screen));
            Assert.Contains(screen.GetComponentsInChildren<UILabel>(), l => l.Text == "All your activities are uploaded");
            screen.GetComponentsInChildren<UIButton>().Single(b => b.name == "trainingDiaryButton").OnClick.Invoke();
            Assert.Matches("/redirect/access\\?actionto=1&username=anna@example.com&", Application.OpenedUrls.Last());
        }

        [Fact]
        public void OnAppleTvTheTrainingDiaryIsNotOffered()
        {
            var screen = Open(UIRect.Create<LastActivitiesScreenAppleTv>());

            Assert.Contains(screen.GetComponentsInChildren<UILabel>(), l => l.Text == "All your activities are uploaded");
            Assert.Null(screen.GetComponentsInChildren<UIButton>().FirstOrDefault(b => b.name == "trainingDiaryButton"));
        }

        [Fact]
        public void TheActivityDetailScreenHoldsItsViews()
        {
            var screen = UIScreen.CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDekstop, ActivityDetailScreenMobile, ActivityDetailScreenAppleTv>();
            screens.Push(screen);
            PlayerLoop.RunFrame();

            Assert.All(new Component[] { screen.GetComponentInChildren<ActivityInfoViewBase>(), screen.GetComponentInChildren<ActivityZonesViewBase>(),
                screen.GetComponentInChildren<ActivityRatingViewBase>(), screen.GetComponentInChildren<ActivityImportStateViewBase>() },
                view => Assert.Same(screen.transform, view.transform.parent));
        }

        private sealed class FakeActivityManager : IActivityManager
        {
            public readonly List<ActivityData> List = new List<ActivityData>();
            public readonly List<ActivityData> Imported = new List<ActivityData>();

            public IReadOnlyList<ActivityData> GetAllNotImported() => List.ToList();
            public void StartImport(ActivityData activity) => Imported.Add(activity);
            public void DeleteActivity(ActivityData activity) => List.Remove(activity);
            public void Init() { }
            public void Save(ActivityData activity) { }
            public Task<ActivityApiData> GetActivityFromApi(int id) => Task.FromResult<ActivityApiData>(null);
            public Task RefreshAsync() => Task.CompletedTask;
        }

        private sealed class FakeUserManager : IUserManager
        {
            private readonly UserData user;
            public FakeUserManager(UserData user) => this.user = user;
            public UserData GetUser() => user;
            public void SaveUser(UserData user, bool noSync = false) { }
            public UserSettingsData GetSettings() => new UserSettingsData();
            public void ChangeSettingsIf(Func<UserSettingsData, bool> changeFunc) { }
            public Task RefreshAsync() => Task.CompletedTask;
        }
    }
}
