/*
 * In-memory IActivityManager that starts with six sample activities in different import states and
 * keeps everything in a list. Nothing is stored or sent, the refresh only waits half a second, and
 * API lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity
{
    public class ActivityManagerMock : IActivityManager, IRefreshable
    {
        private readonly IEventAggregator messenger;

        private readonly int userId;
        private List<ActivityData> activities = new List<ActivityData>();

        public ActivityManagerMock(int userId)
        {
            this.userId = userId;
            CreateActivities();
        }

        public void Init()
        {
        }

        public IReadOnlyList<ActivityData> GetAllNotImported()
        {
            // Returns a copy, so callers cannot change the internal list.
            return activities.ToList();
        }

        public void Save(ActivityData activity)
        {
            activity.UserId = userId;
            // Remove then Add leaves one entry for an activity already held and moves it to the
            // end.
            activities.Remove(activity);
            activities.Add(activity);
        }

        public void StartImport(ActivityData activity)
        {
            // The import id is the current UTC file time as text; State keeps its default
            // Importing and never changes afterwards.
            var importId = DateTimeUtils.Now.ToFileTimeUtc().ToString();
            activity.Import = new ActivityImportData()
            {
                Id = importId
            };
        }

        public Task<ActivityApiData> GetActivityFromApi(int id)
        {
            return Task.FromResult((ActivityApiData) null);
        }
        
        async Task IRefreshable.RefreshAsync()
        {
            await Task.Delay(500);
        }

        private void CreateActivities()
        {
            for (var i = 0; i < 6; i++)
            {
                var mock = new ActivityData()
                {
                    UserId = userId,
                    Name = "Mock activity " + i,
                    StartTimeUtc = DateTime.UtcNow - TimeSpan.FromDays(i),
                    TotalTime = 2160
                };
                // i % 3 spreads the states: activities 0 and 3 get a default Importing import, 1
                // and 4 an Error import, and 2 and 5 none; each starts i days back.
                switch (i%3)
                {
                    case 0:
                        mock.Import = new ActivityImportData();
                        break;
                    case 1:
                        mock.Import = new ActivityImportData() {State = ActivityImportState.Error};
                        break;
                }
                activities.Add(mock);
            }
        }

        public void DeleteActivity(ActivityData activity)
        {
            throw new NotImplementedException();
        }
    }
}
