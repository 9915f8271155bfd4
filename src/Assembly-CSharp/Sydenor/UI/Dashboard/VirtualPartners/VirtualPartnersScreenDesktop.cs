/*
 * Desktop variant of the partner screen that adds directional focus navigation. After the base
 * Initialize builds the views, a UINavigation component is added. UpdateNavigation then rebuilds
 * the whole graph of focus links from scratch, once at startup and again whenever either list's
 * visible items change. When focus moves, OnSelectedGameObjectChanged scrolls the enclosing list
 * so that the focused item is brought into view.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

using Node = Sydenor.UI.Common.Navigation.UINavigation.Node;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersScreenDesktop : VirtualPartnersScreenBase
    {
        UINavigation navigation;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The graph is rebuilt on these events because only items that are currently visible
            // receive nodes.
            availablePartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            selectedPartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            navigation = AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
            navigation.FocusChanged = OnSelectedGameObjectChanged;


            var index = navigation.transform.GetSiblingIndex();
            navigation.transform.SetSiblingIndex(index - 1);


            // Builds the first graph immediately, before either list event has fired.
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // Clearing first ensures that nodes for items no longer visible do not linger in the
            // graph.
            navigation.Clear();

            // Close button
            var closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);

            // Available title filters
            var availableSortByNameNode = navigation.Add(availablePartnersFilter.NameSortButton.ButtonComponent);
            var availableSortByTimeNode = navigation.Add(availablePartnersFilter.TimeSortButton.ButtonComponent);
            var availableSortOrderAscNode = navigation.Add(availablePartnersFilter.AscendingButton.ButtonComponent);
            var availableSortOrderDescNode = navigation.Add(availablePartnersFilter.DescendingButton.ButtonComponent);
            var availableSearchButtonNode = navigation.Add(availablePartnersFilter.SearchButton.ButtonComponent);
            var availableSearchInputNode = navigation.Add(availablePartnersFilter.SearchInput.InputFieldComponent);

            // Available partners
            var availablePartnersNodes = new List<Node>();
            foreach (UIListViewItem item in availablePartnersList.VisibleItems)
            {
                var itemNode = navigation.Add(item.SelectableComponent);
                availablePartnersNodes.Add(itemNode);
            }

            // Selected partners
            var selectedPartnersNodes = new List<Node>();
            foreach (UIListViewItem item in selectedPartnersList.VisibleItems)
            {
                var itemNode = navigation.Add(item.SelectableComponent);
                selectedPartnersNodes.Add(itemNode);
            }

            // Either of these is null when its list has no visible items, which is why the later
            // links fall back with ??.
            var firstAvailable = availablePartnersNodes.FirstOrDefault();
            var firstSelected = selectedPartnersNodes.FirstOrDefault();


            // The close button leads down into the chosen list when it has items and otherwise
            // into the available list. Its left link wraps to the search box at the end of the
            // filter row.
            closeButtonNode.Set(
                left: availableSearchInputNode,
                down: firstSelected ?? firstAvailable
            );

            // The filter controls form one row, from left to right: name sort, time sort,
            // ascending, descending, search button and search input. The input's right link wraps
            // to the close button, and every control in the row leads down to the first available
            // item.
            availableSortByNameNode.Set(
                right: availableSortByTimeNode,
                down: firstAvailable
            );

            availableSortByTimeNode.Set(
                left: availableSortByNameNode,
                right: availableSortOrderAscNode,
                down: firstAvailable
            );

            availableSortOrderAscNode.Set(
                left: availableSortByTimeNode,
                right: availableSortOrderDescNode,
                down: firstAvailable
            );

            availableSortOrderDescNode.Set(
                left: availableSortOrderAscNode,
                right: availableSearchButtonNode,
                down: firstAvailable
            );

            availableSortSearchSet();

            void availableSortSearchSet()
            {
                availableSearchButtonNode.Set(
                    left: availableSortOrderDescNode,
                    right: availableSearchInputNode,
                    down: firstAvailable
                );
            }


            availableSearchInputNode.Set(
                left: availableSearchButtonNode,
                right: closeButtonNode,
                down: firstAvailable
            );

            // Available partners
            for (int i = 0; i < availablePartnersNodes.Count; i++)
            {
                var itemNode = availablePartnersNodes[i];

                // The available column is a vertical chain in which the first item leads up to the
                // search box and the last has no down link. Right jumps to the first chosen item,
                // or to the close button when the chosen list is empty.
                var up = i > 0 ? availablePartnersNodes[i - 1] : availableSearchInputNode;
                var down = i < availablePartnersNodes.Count - 1 ? availablePartnersNodes[i + 1] : null;


                var right = firstSelected ?? closeButtonNode;


                itemNode.Set(
                    up: up,
                    right: right,
                    down: down
                );
            }

            // Selected partners
            for (int i = 0; i < selectedPartnersNodes.Count; i++)
            {
                var itemNode = selectedPartnersNodes[i];

                // The chosen column mirrors the available one: its first item leads up to the
                // close button, and left jumps to the first available item or the search box.
                // Right always returns to the close button.
                var up = i > 0 ? selectedPartnersNodes[i - 1] : closeButtonNode;
                var down = i < selectedPartnersNodes.Count - 1 ? selectedPartnersNodes[i + 1] : null;


                var left = firstAvailable ?? availableSearchInputNode;


                itemNode.Set(
                    left: left,
                    up: up,
                    right: closeButtonNode,
                    down: down
                );
            }

            // The close button is the default focus target, and UpdateTopology is called only
            // after every link has been set.
            navigation.Default = closeButtonNode;

            navigation.UpdateTopology();
        }

        void OnSelectedGameObjectChanged()
        {
            // When Rect is null, the scroll-view lookup is skipped and nothing scrolls.
            var rect = navigation.Selected.Rect;
            var listView = rect?.GetComponentInParent<UIScrollView>();
            if (listView != null)
            {
                // Scrolls to the whole list item that contains the focused control, or to the
                // control itself when it sits outside any item.
                UIRect item = rect.GetComponentInParent<UIListViewItem>();
                if (item == null)
                {
                    item = rect;
                }

                if (item.TryGetPositionInParent(listView.Content, out Vector2 position))
                {
                    // The target is padded by 1 unit on each side, so an item of 447 by 100 at (0,
                    // 300) gives a rect at (-1, 299) sized 449 by 102.
                    var rectToFocus = new Rect(position + new Vector2(-1, -1), item.Size + new Vector2(2, 2));
                    listView.ScrollTo(rectToFocus, false);
                }
            }

        }

    }
}
