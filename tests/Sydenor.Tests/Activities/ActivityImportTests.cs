using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Storage.KeyValueStorage;
using Xunit;

namespace Sydenor.Tests.Activities
{
    /// <summary>
    /// ActivityManager against a fake API: an activity sent at the end of a training, its import polled until the
    /// server has done it, the error the server gives, an activity saved but not sent (e.g. the app closed offline), a partner's activity.
    /// </summary>
    [Collection("IoC")]
    public class ActivityImportTests
    {
        private const int UserId = 101;

        private readonly FakeWorkoutServer server = new FakeWorkoutServer();
        private readonly MessageRecorder messenger = new MessageRecorder();
        private readonly IStorageManager storage = new KeyValueStorageManager(new DictionaryValueStorage());
        private readonly ActivityManager manager;

        public ActivityImportTests()
        {
            var config = new OAuth2Config { ServerUri = new Uri("http://api.test/"), AccessTokenUri = "oauth2/token", ClientId = "client", ClientSecret = "secret" };
            var api = new ApiManager(messenger, new HttpClient(server), config);
            api.LoginRemembered("refresh", UserId);
            IoC.GetInstance = (type, key) =>
                type == typeof(ApiManager) ? api : type == typeof(IEventAggregator) ? messenger : type == typeof(IStorageManager) ? storage : (object)null;
            manager = new ActivityManager(UserId);
        }

        private static ActivityData Activity() => new ActivityData
        {
            Name = "Evening ride",
            StartTimeUtc = new DateTime(2026, 12, 1, 18, 0, 5, DateTimeKind.Utc),
            TotalTime = 600,
            Timeseries = new Dictionary<SydenorAttribute, List<double>>
            {
                [SydenorAttribute.Speed] = new List<double> { 10, double.NaN },
                [SydenorAttribute.Power] = new List<double> { 200, 210 },
            },
        };

        private async Task<List<ActivityImportRefreshedMessage>> RefreshUntil(int messages)
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (messenger.Published<ActivityImportRefreshedMessage>().Count < messages && DateTime.UtcNow < until)
            {
                await ((IRefreshable)manager).RefreshAsync();
                await Task.Delay(100);
            }
            return messenger.Published<ActivityImportRefreshedMessage>();
        }

        [Fact]
        public async Task AnActivityIsSentThenPolledUntilImported_AndNoLongerKeptOnTheDevice()
        {
            var activity = Activity();
            manager.Save(activity);
            server.StateAnswer = "{\"id\": \"job1\", \"state\": 3, \"workoutid\": 77}";

            manager.StartImport(activity);
            var messages = await RefreshUntil(2);

            Assert.Equal(ActivityImportState.Importing, messages[0].Import.State);
            Assert.Equal((activity.LocalId, 77, ActivityImportState.Success), (messages[1].LocalId, messages[1].ActivityId, messages[1].Import.State));
            Assert.Empty(manager.GetAllNotImported());
        }

        [Fact]
        public async Task TheImportSendsTheStartTimeAndTheTimeseriesInTheApisForm()
        {
            manager.StartImport(Activity());
            await RefreshUntil(1);

            var form = Assert.Single(server.Imports);
            Assert.Equal("2026-12-01 18:00:05", form["starttime"]);
            Assert.Equal("600", form["totaltime"]);
            Assert.Equal("[{\"meta\":{\"atributeid\":3},\"data\":[36.0,null]},{\"meta\":{\"atributeid\":4},\"data\":[200.0,210.0]}]",
                FakeWorkoutServer.FromBase64Gzip(form["timeseries"]));
        }

        [Fact]
        public async Task AFailedImportKeepsTheActivityWithTheServersReason()
        {
            var activity = Activity();
            manager.Save(activity);
            server.StateAnswer = "{\"id\": \"job1\", \"state\": 2, \"statedetail\": \"The activity is too short.\"}";

            manager.StartImport(activity);
            var failed = (await RefreshUntil(2))[1];

            Assert.Equal(ActivityImportState.Error, failed.Import.State);
            var kept = Assert.Single(manager.GetAllNotImported());
            Assert.Equal(ActivityImportState.Error, kept.Import.State);
            Assert.Equal("The activity is too short.", kept.Import.Error);
        }

        [Fact]
        public async Task AnActivitySavedOfflineIsImportedAtTheNextStart()
        {
            manager.Save(Activity());

            var next = new ActivityManager(UserId);
            next.Init();
            await ((IRefreshable)next).RefreshAsync();

            Assert.Single(server.Imports);
            Assert.Equal("job1", Assert.Single(next.GetAllNotImported()).Import.Id);
        }

        [Fact]
        public async Task APartnersActivityComesWithItsTimeseries_SpeedInMetresPerSecond()
        {
            var activity = await manager.GetActivityFromApi(9001);

            Assert.Equal(9001, activity.Id);
            Assert.Equal(74f, activity.UserWeight);
            Assert.Equal(new[] { 10.0, 5.0 }, activity.Timeseries[SydenorAttribute.Speed].Select(v => Math.Round(v, 6)));
            Assert.Equal(new[] { 250.0, 200.0 }, activity.Timeseries[SydenorAttribute.Power]);
        }
    }
}
