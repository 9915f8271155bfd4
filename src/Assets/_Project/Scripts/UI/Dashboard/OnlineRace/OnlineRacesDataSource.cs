/*
 * Supplies rows for the online races list. There is one section with no header and one 64-unit row
 * per entry in Data, and each row is an OnlineRaceListItemView reused through the list's recycle
 * pool. Row colors depend on the dashboard controller's selected race, so the list has to reload
 * when that selection changes.
 */
using System.Collections.Generic;
using Sydenor.Backend.OnlineRace;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDataSource : IListViewDataSource
    {
        private const string RecycleId = "OnlineRaceView";

        /// <summary>
        /// Public so the list controller can replace or edit it; row indices map directly onto this
        /// list, and GetItem throws for a row outside it.
        /// </summary>
        public List<OnlineRaceData> Data = new List<OnlineRaceData>();
        private UnitSystem unitSystem;
        private int loggedUserId;
        private OnlineRacesDashboardViewController dashboardController;

        public OnlineRacesDataSource(int loggedUserId, OnlineRacesDashboardViewController dashboardController, UnitSystem unitSystem)
        {
            this.loggedUserId = loggedUserId;
            this.dashboardController = dashboardController;
            this.unitSystem = unitSystem;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            OnlineRaceData onlineRaceData = Data[row];

            // Recycled items keep their previous state, so both branches below set every color and
            // Set refills every field.
            OnlineRaceListItemView item = (OnlineRaceListItemView) listView.GetRecycledItem(RecycleId);

            if (item == null)
            {
                item = UIRect.Create<OnlineRaceListItemView>(listView.transform);
                item.RecycleId = RecycleId;
            }

            // Null propagation keeps this from throwing while no race is selected.
            if (dashboardController.SelectedRace?.Id == onlineRaceData.Id)
            {
                item.BackgroundColor = Colors.Blue;
                item.ProfileColor = Colors.DarkGray33;
            }
            else
            {
                item.ProfileColor = Colors.Gray33;
                // Unselected rows alternate: row 0 gets Black25, row 1 gets Clear, row 2 gets
                // Black25 again.
                item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }
            
            // Registration is checked against the logged-in user id given to the constructor, and
            // the racer count is the size of RacerIds.
            item.Set(onlineRaceData.Id, onlineRaceData.Name, onlineRaceData.OwnerName, onlineRaceData.IsUserRegistered(loggedUserId), onlineRaceData.RouteProfileUrl,
                onlineRaceData.PasswordRequired, onlineRaceData.Distance, onlineRaceData.RacerIds.Count,
                onlineRaceData.StartTimeUtc, unitSystem);

            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return 64;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
