/*
 * Single-selection racer list that keeps its selection across data reloads. Every selection,
 * whether by click or by SetSelectedItem, goes through OnItemSelected. Its UpdateSelection
 * listener marks the visible items and remembers the racer's UserId. After the controller reloads
 * data it sets NeedReselectLastItem, and the next Update reselects that racer or falls back to the
 * first visible row.
 */
using System;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class RacersListView : UIListView
    {
        /// <summary>
        /// UserId of the last selected racer; -1 means no racer has been selected yet.
        /// </summary>
        private int selectedItemUserId = -1;

        public Action<OnlineRaceRiderData> RacerSelected { get; set; }

        public RacersListViewController Controller { get; private set; }

        public bool NeedReselectLastItem { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<RacersListViewController>();
        }

        // Inicializace UI komponent
        protected override void Initialize()
        {
            base.Initialize(); 
            AllowsMultipleSelection = false;
            OnItemSelected.AddListener(UpdateSelection);
            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }

        public void SetSelectedItem(RacersListItemView listViewItem)
        {
            var path = GetPath(listViewItem);
            // Raising the event instead of selecting directly makes every listener, including the
            // screen's detail column, react as it would to a click.
            OnItemSelected.Invoke(path.section, path.row);
        }

        public void ReselectLastItem()
        {
            // Only visible items are searched. A racer that is filtered out or not currently
            // visible falls back to the first visible item, and with no visible items nothing is
            // selected.
            if (selectedItemUserId > -1)
            {
                foreach (RacersListItemView visibleItem in VisibleItems)
                {
                    if (visibleItem.Data.UserId == selectedItemUserId)
                    {
                        SetSelectedItem(visibleItem);
                        return;
                    }
                }
            }

            if (VisibleItems.Length > 0)
            {
                SetSelectedItem((RacersListItemView)VisibleItems[0]);
            }
        }

        protected override void Update()
        {
            base.Update();
            if (NeedReselectLastItem)
            {
                ReselectLastItem();
                NeedReselectLastItem = false;
            }
        }

        private void UpdateSelection(int section, int row)
        {
            var selectedListViewPath = new ListViewPath(section, row);
            SelectItem(selectedListViewPath);

            // Flags are cleared on all visible items first, so only the paths now in SelectedPaths
            // end up marked.
            foreach (UIListViewItem visibleItem in VisibleItems)
            {
                ((RacersListItemView)visibleItem).Selected = false;
            }

            foreach (ListViewPath selectedPath in SelectedPaths)
            {
                RacersListItemView listViewComponent = (RacersListItemView)GetVisibleItem(selectedPath);
                listViewComponent.Selected = true;
            }

            var item = GetVisibleItem(selectedListViewPath) as RacersListItemView;
            selectedItemUserId = item.Data.UserId;
        }
    }
}
