/*
 * Supplies rows for the race start list: one section with no header, and one RacersListItemView
 * per rider in Data, reused through the list's recycle pool. Row height comes from
 * RacersListItemView.ViewHeight, so the list and the item agree on 80 units.
 */
using System.Collections.Generic;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class RacersDataSource : IListViewDataSource
    {
        private const string RecycleId = "RacersView";
        
        public List<OnlineRaceRiderData> Data = new List<OnlineRaceRiderData>();
        private readonly PowerUnit powerUnit;
        
        public RacersDataSource(PowerUnit powerUnit)
        {
            this.powerUnit = powerUnit;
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
            OnlineRaceRiderData raceRiderData = Data[row];

            RacersListItemView item = (RacersListItemView) listView.GetRecycledItem(RecycleId);

            if (item == null)
            {
                item = UIRect.Create<RacersListItemView>(listView.transform);
                item.RecycleId = RecycleId;
            }
            
            // Striped by row, with even rows Black25 and odd rows Clear. The color is set every
            // time because recycled items keep their old color.
            item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            item.SetData(raceRiderData, powerUnit);

            return item;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        /// <summary>
        /// Refreshes one row in place without a reload. A row that is not currently visible, or
        /// whose item is not this type, is skipped and gets its data from GetItem instead.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
            RacersListItemView item = listView.GetVisibleItem(new ListViewPath(section, row)) as RacersListItemView;

            if (item == null)
            {
                return;
            }
            
            // The row must lie within Data, or indexing throws.
            OnlineRaceRiderData raceRiderData = Data[row];
            item.SetData(raceRiderData, powerUnit);
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RacersListItemView.ViewHeight;
        }
    }
}
