/*
 * Desktop start list with keyboard or controller navigation. A UINavigation graph links the title
 * close button, the six filter controls and every visible list row. It is rebuilt whenever the
 * list's visible items change. When focus lands inside a scroll view, the focused row is scrolled
 * into view and selected, so moving through the list also updates the right column.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class StartListScreenDesktop : StartListScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            navigation = AddComponent<UINavigation>();
            navigation.FocusChanged = OnSelectedGameObjectChanged;
            RacersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            UpdateNavigation();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override UserProfileModelViewBase CreateModelView()
        {
            return UIRect.Create<UserProfileModelViewDesktop>(RightColumnRect.transform);
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected void OnSelectedGameObjectChanged()
        {
            // A null selection leaves scrollViewComponent null, so nothing happens; only focus
            // inside a scroll view is handled.
            var selectedRect = navigation.Selected.Rect;
            var scrollViewComponent = selectedRect?.GetComponentInParent<UIScrollView>();
            if (scrollViewComponent != null)
            {
                var itemComponent = selectedRect.GetComponentInParent<RacersListItemView>();
                // Scrolls to the whole row when the focused element sits inside one, and otherwise
                // to the focused element itself.
                var elementRect = itemComponent ?? selectedRect;
                if(elementRect.TryGetPositionInParent(scrollViewComponent.Content, out var position))
                {
                    // The frame is grown by 1 unit on every side: its position moves by (-1, -1)
                    // and its size increases by 2 in each dimension.
                    Rect selectedElementFrame = new Rect(position + new Vector2(-1, -1), elementRect.Size + new Vector2(2, 2));
                    scrollViewComponent.ScrollTo(selectedElementFrame, false);
                }
                RacersListView.SetSelectedItem(itemComponent);
            }
        }

        private void UpdateNavigation()
        {
            // Starts from an empty graph on each call and rebuilds every node from the current
            // visible rows.
            navigation.Clear();

            var titleCloseButtonNode = navigation.Add(TitleView.CloseButton.ButtonComponent, null, true, null);
            navigation.Default = titleCloseButtonNode;

            var nameSortNode = navigation.Add(RacersFilterView.NameSortButton.ButtonComponent, null, true, null);

            var ftpSortNode = navigation.Add(RacersFilterView.FtpSortButton.ButtonComponent, null, true, null);

            var ascSortNode = navigation.Add(RacersFilterView.AscendingButton.ButtonComponent, null, true, null);

            var descSortNode = navigation.Add(RacersFilterView.DescendingButton.ButtonComponent, null, true, null);

            var searchButtonNode = navigation.Add(RacersFilterView.SearchButton.ButtonComponent, null, true, null);

            var searchInputNode = navigation.Add(RacersFilterView.SearchInput.InputFieldComponent, null, true, null);

            var listVisibleItemNodes = new List<UINavigation.Node>();

            foreach (var listVisibleItem in RacersListView.VisibleItems)
            {
                var listVisibleItemNode = navigation.Add(listVisibleItem.SelectableComponent, null, true, null);
                listVisibleItemNodes.Add(listVisibleItemNode);
            }

            var firstListVisibleItemNode = listVisibleItemNodes.FirstOrDefault();
            // Each row links to its previous and next rows, and the first row's previous neighbour
            // is the search input. The title close button fills both remaining sides.
            for (int index = 0; index < listVisibleItemNodes.Count; index++)
            {
                var previousListVisibleItemNode = index > 0 ? listVisibleItemNodes[index - 1] : searchInputNode;
                var nextListVisibleItemNode = index < listVisibleItemNodes.Count - 1 ? listVisibleItemNodes[index + 1] : null;

                listVisibleItemNodes[index].Set(titleCloseButtonNode, previousListVisibleItemNode, titleCloseButtonNode, nextListVisibleItemNode);
            }

            // The last row gets the close button in its fourth neighbour slot, where the null next
            // row was.
            var lastListVisibleItemNode = listVisibleItemNodes.Count > 0 ? listVisibleItemNodes[listVisibleItemNodes.Count - 1] : null;
            lastListVisibleItemNode?.Set(null, null, null, titleCloseButtonNode);

            // With an empty list, the close button falls back to the search input and the
            // name-sort button in the slots that would hold the last and first rows.
            titleCloseButtonNode.Set(searchInputNode, lastListVisibleItemNode ?? searchInputNode, firstListVisibleItemNode ?? nameSortNode, searchInputNode);

            // The filter controls are chained in screen order: name sort, FTP sort, ascending,
            // descending, search button, search input. Each is also linked to the close button and
            // to the first visible row, which is null when the list is empty.
            nameSortNode.Set(titleCloseButtonNode, titleCloseButtonNode, ftpSortNode, firstListVisibleItemNode);
            ftpSortNode.Set(nameSortNode, titleCloseButtonNode, ascSortNode, firstListVisibleItemNode);
            ascSortNode.Set(ftpSortNode, titleCloseButtonNode, descSortNode, firstListVisibleItemNode);
            descSortNode.Set(ascSortNode, titleCloseButtonNode, searchButtonNode, firstListVisibleItemNode);
            searchButtonNode.Set(descSortNode, titleCloseButtonNode, searchInputNode, firstListVisibleItemNode);
            searchInputNode.Set(searchButtonNode, titleCloseButtonNode, titleCloseButtonNode, firstListVisibleItemNode);
            
            
            navigation.UpdateTopology();
        }
    }
}
