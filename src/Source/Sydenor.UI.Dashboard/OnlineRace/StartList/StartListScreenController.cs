/*
 * Loads the race detail for RaceId on Start and again every 300 seconds, and keeps the user's sort
 * type, sort direction and name filter. Each change to those, and each successful load, rebuilds
 * the racer list from the cached race and hands it to RacersListViewController.SetItems. RaceId
 * must be set before Start, and RacersListViewController before the first load completes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.OnlineRace;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class StartListScreenController : BaseScreenController
    {
        private const float AutoRefreshInterval = 300; // 5 minut

        private string userNameFilter = string.Empty;
        private RacersOrderType orderType = RacersOrderType.Name;
        private RacersOrderDirection orderDirection = RacersOrderDirection.Ascending;
        private TimeSpan lastLoadDataAttempt;
        private StartListScreenBase screen;
        private OnlineRaceData onlineRace;
        private IOnlineRaceManager onlineRaceManager;

        public int RaceId { get; set; }
        public RacersListViewController RacersListViewController { get; set; }

        protected override void Awake()
        {
            base.Awake();
            onlineRaceManager = Caliburn.Micro.IoC.Get<IOnlineRaceManager>();
            screen = GetComponent<StartListScreenBase>();
        }

        protected override void Start()
        {
            base.Start();
            LoadData();
        }

        protected void Update()
        {
            // The timer counts from when the last load started, not when it finished. A slow or
            // failed request is therefore retried 300 seconds after it began rather than on every
            // frame.
            if(Clock.SecondsSince(lastLoadDataAttempt) > AutoRefreshInterval)
            {
                LoadData();
            }
        }

        public void Search(string userName)
        {
            userNameFilter = userName;
            UpdateRacerList();
        }

        public void SetOrderType(RacersOrderType orderType)
        {
            this.orderType = orderType;
            UpdateRacerList();
        }

        public void SetOrder(RacersOrderDirection order)
        {
            this.orderDirection = order;
            UpdateRacerList();
        }

        private async Task LoadData()
        {
            // Stamped before the await so Update does not start another load while this one is in
            // flight.
            lastLoadDataAttempt = Clock.Now;

            // A null result replaces the cached race. After that, filter changes leave the list
            // untouched until a later load succeeds.
            onlineRace = await onlineRaceManager.GetOnlineRaceDetailFromApi(RaceId);
            if(IsDestroyed)
            {
                return;
            }

            if (onlineRace != null)
            {
                UpdateRacerList();
            }
            else
            {
                log.Error("Online race detail download failed");
            }
        }

        private void UpdateRacerList()
        {
            if (onlineRace == null)
            {
                return;
            }

            // Works on a copy, so sorting and filtering do not reorder the race's own Racers
            // sequence.
            var racers = onlineRace.Racers.ToList();

            switch (orderType)
            {
                case RacersOrderType.Ftp:
                    racers.Sort((a, b) => orderDirection == RacersOrderDirection.Ascending ? a.Ftp.CompareTo(b.Ftp) : -a.Ftp.CompareTo(b.Ftp));
                    break;
                default:
                    racers.Sort((a, b) => orderDirection == RacersOrderDirection.Ascending ? a.Name.CompareTo(b.Name) : -a.Name.CompareTo(b.Name));
                    break;
            }

            // Sorting runs before filtering, and a blank or whitespace-only filter shows everyone.
            // Matching is a case-insensitive substring test, so "ann" matches "Joanna".
            if (!string.IsNullOrWhiteSpace(userNameFilter))
            {
                racers = racers.Where(a => a.Name.ToLower().Contains(userNameFilter.ToLower())).ToList();
            }


            RacersListViewController.SetItems(racers);
        }

        public enum RacersOrderType
        {
            Name,
            Ftp
        }

        public enum RacersOrderDirection
        {
            Ascending,
            Descending
        }
    }
}
