/*
 * Shows the desktop dashboard as a strip twice the screen width, with the route view on the left
 * half and the race view on the right half. It switches between them by sliding the strip and
 * fading the background, and destroys the view that moved out of sight once the slide ends. After
 * each switch, subscription change or race selection, it rebuilds the controller/keyboard
 * navigation graph. UpdateBaseNavigation registers the header controls first.
 * UpdateRouteNavigation or UpdateRaceNavigation then adds the controls of the current view,
 * rewires the header neighbours and finishes with UpdateTopology. The race graph also scrolls the
 * selected control into view.
 */
namespace Sydenor.UI.Dashboard
{
    using Sydenor.Backend.OnlineRace;
    using Sydenor.Backend.User.Subscription;
    using Sydenor.UI.Factories;
    using Sydenor.UI.Common.Navigation;
    using Sydenor.UI.Dashboard.Challenge;
    using Sydenor.UI.Dashboard.OnlineRace;
    using Sydenor.UI.Dashboard.RouteDetail;
    using Sydenor.UI.Dashboard.VirtualPartners;
    using PeldaRia.UI;
    using PeldaRia.UI.ToggleBar;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using PeldaRia.Utils.Clocks;

    public class DashboardScreenDesktop : DashboardScreenBase
    {
        #region Properties

        /// <summary>
        /// Holds the navigation graph for the whole screen. The Update*Navigation methods clear and
        /// refill it, so node references never outlive one rebuild.
        /// </summary>
        public UINavigation Navigation { get; private set; }

        #endregion

        #region Methods

        protected override void Initialize()
        {
            base.Initialize();

            // Added here so the graph exists before any Show*Dashboard or SetSubscription call
            // tries to fill it.
            this.Navigation = this.AddComponent<UINavigation>();
        }

        #region DashboardScreenBase implementation

        /// <summary>
        /// Virtual so a subclass can supply another race view. GetOnlineRacesDashboardView only
        /// finds OnlineRacesDashboardViewDesktop children, so an override here needs a matching
        /// override there. Otherwise ShowRaceDashboard would create a new view on every call.
        /// </summary>
        protected virtual OnlineRacesDashboardViewBase CreateOnlineRacesDashboardView()
        {
            return UIRect.Create<OnlineRacesDashboardViewDesktop>(this.Content.transform);
        }

        /// <summary>
        /// Returns null when no race view is under Content. ShowRaceDashboard treats that as
        /// "create one", and the route slide callback treats it as "nothing to destroy".
        /// </summary>
        protected virtual OnlineRacesDashboardViewBase GetOnlineRacesDashboardView()
        {
            return this.Content.GetComponentInChildren<OnlineRacesDashboardViewDesktop>();
        }

        /// <summary>
        /// Reuses an existing route view and wires its controller to the dashboard controller in
        /// both directions only when it creates the view. It then slides the strip so the left half
        /// shows. The race view is destroyed only when the slide finishes, so it stays visible
        /// while it moves out.
        /// </summary>
        public override void ShowRouteDashboard()
        {
            var routeView = this.Content.GetComponentInChildren<RouteDashboardViewDesktop>();

            if (routeView == null)
            {
                routeView = UIRect.Create<RouteDashboardViewDesktop>(this.Content.transform);
                // The two-way controller link is set only on creation; a reused view keeps the
                // link it already has.
                this.Controller.RouteDashboardController = routeView.Controller;
                routeView.Controller.DashboardController = this.Controller;
            }

            var duration = 0.5f;
            var color = this.BackgroundImage.Color;
            // The background fades out once the map has loaded so the map shows through behind the
            // route view. Before that the background stays opaque: MapLoaded false gives alpha 1.
            color.a = (this.Controller.Map.MapLoaded) ? 0 : 1;

            this.BackgroundImage.SetColorAnimated(color, duration);

            var position = this.Content.Position;
            position.x = 0;

            // The race view's nodes become invalid once it is destroyed, so the navigation is
            // rebuilt in the same callback, after the destroy.
            this.Content.SetPositionAnimated(position, duration, () =>
            {
                var raceView = this.GetOnlineRacesDashboardView();

                if (raceView != null)
                {
                    UnityEngine.Object.Destroy(raceView.gameObject);
                }

                this.UpdateRouteNavigation();
            });

            // CurrentView points at the new view right away, before the slide has finished.
            this.CurrentView = routeView.transform;
        }

        /// <summary>
        /// Mirror of ShowRouteDashboard for the right half. On first creation it wires the
        /// controllers, copies the ShowStartList setting into the detail view and stamps the
        /// refresh attempt time. It then slides the strip left, and destroys the route view when
        /// the slide ends.
        /// </summary>
        public override void ShowRaceDashboard()
        {
            var raceView = this.GetOnlineRacesDashboardView();

            if (raceView == null)
            {
                raceView = this.CreateOnlineRacesDashboardView();
                raceView.Controller.DashboardController = this.Controller;
                this.Controller.OnlineRacesDashboardViewController = raceView.Controller;
                raceView.transform.localPosition = Vector3.zero;

                raceView.RaceDetailView.ShowStartList = this.Controller.ShowStartList;

                // Recorded only when the view is created, not when an existing view is shown
                // again.
                this.Controller.LastRefreshOnlineRacesAttempt = PeldaRia.Utils.Clocks.Clock.Now;
            }

            var duration = 0.5f;
            var color = this.BackgroundImage.Color;
            // The race half always gets an opaque background, unlike the route half, which depends
            // on whether the map has loaded.
            color.a = 1;

            this.BackgroundImage.SetColorAnimated(color, duration);

            var position = this.Content.Position;
            // Content is twice the screen width (see LayoutChildren), so half of it is one screen:
            // with a 1920 wide screen, Content is 3840 wide and x becomes -1920, bringing the
            // right half into view.
            position.x = -this.Content.Width / 2;

            this.Content.SetPositionAnimated(position, duration, () =>
            {
                var routeView = this.Content.GetComponentInChildren<RouteDashboardViewBase>();

                if (routeView != null)
                {
                    UnityEngine.Object.Destroy(routeView.gameObject);
                }

                // Gives the toggle bar the focus after the route view is gone, before the race
                // graph is built.
                this.TrainingTypeToggleBar.GetComponent<Selectable>().Select();
                this.UpdateRaceNavigation();
            });

            this.CurrentView = raceView.transform;
        }

        /// <summary>
        /// Rebuilds whichever graph matches the views now under Content, since the subscription
        /// button may have appeared or gone. During a slide both views can exist. Both rebuilds
        /// then run, and because UpdateRaceNavigation clears the graph first, the race graph is the
        /// one that remains.
        /// </summary>
        public override void SetSubscription(UserSubscriptionData subscription)
        {
            base.SetSubscription(subscription);

            if (this.Content.GetComponentInChildren<RouteDashboardViewDesktop>())
            {
                this.UpdateRouteNavigation();
            }

            if (this.Content.GetComponentInChildren<OnlineRacesDashboardViewDesktop>() != null)
            {
                this.UpdateRaceNavigation();
            }
        }

        #endregion

        #region UIView implementation

        protected override void LayoutChildren()
        {
            // Twice the screen width holds both halves side by side; the slide offsets in the Show
            // methods rely on this.
            this.Content.Size = new Vector2(this.Width * 2, this.Height);

            base.LayoutChildren();
        }

        #endregion

        /// <summary>
        /// Registers the header controls and gives them the neighbours they use when no
        /// view-specific wiring overrides them. The subscription node is null when there is no
        /// subscription button. Every ?? fallback here and in the callers covers that case. The
        /// returned tuple lets the callers rewire these same nodes after adding their own.
        /// </summary>
        private (UINavigation.Node, UINavigation.Node, UINavigation.Node, UINavigation.Node, UINavigation.Node) UpdateBaseNavigation()
        {
            var currentValuesNode = this.Navigation.Add(this.currentValues.ButtonComponent);
            var userViewNode = this.Navigation.Add(this.userView.SettingsButton.ButtonComponent, "HighlightParent");
            var menuButtonNode = this.Navigation.Add(this.menuButton.ButtonComponent);
            var toggleBarNode = this.Navigation.Add(this.TrainingTypeToggleBar.SelectableComponent);

            UINavigation.Node subscriptionNode = null;

            if (this.SubscriptionButton != null)
            {
                subscriptionNode = this.Navigation.Add(this.SubscriptionButton.ButtonComponent);
            }

            //Current values
            currentValuesNode.Set(menuButtonNode, null, userViewNode, null);

            //User view
            userViewNode.Set(currentValuesNode, null, subscriptionNode ?? menuButtonNode, null);

            //Subscription
            if (subscriptionNode != null)
            {
                // Only wired when the button exists. Otherwise the user view and menu button link
                // to each other directly through the fallbacks.
                subscriptionNode.Set(userViewNode, toggleBarNode, menuButtonNode, toggleBarNode);
            }

            //Menu button
            menuButtonNode.Set(subscriptionNode ?? userViewNode, toggleBarNode, currentValuesNode, toggleBarNode);

            //Toggle bar
            toggleBarNode.Set(null, menuButtonNode, null, menuButtonNode);

            //Default
            this.Navigation.Default = menuButtonNode;

            return (currentValuesNode, userViewNode, subscriptionNode, menuButtonNode, toggleBarNode);
        }

        /// <summary>
        /// Builds the route view's graph. While the start indicator shows, the graph holds only its
        /// cancel button and nothing else. Otherwise it adds the route detail, challenge and
        /// content controls to the header nodes and rewires the header nodes to reach them.
        /// </summary>
        public void UpdateRouteNavigation()
        {
            this.Navigation.Clear();

            var view = this.Controller.RouteDashboardController.View;
            var detailView = view.RouteDetailView;
            var challengesView = view.ChallengesView as ChallengesViewDesktop;

            if (!this.startIndicator.Hidden)
            {
                // Returning early leaves the cancel button as the only node, so focus cannot leave
                // the indicator.
                var cancelButtonNode = this.Navigation.Add(this.startIndicator.cancelButton.ButtonComponent);
                this.Navigation.Default = cancelButtonNode;
                this.Navigation.UpdateTopology();
                return;
            }

            var (currentValuesNode, userViewNode, subscriptionNode, menuButtonNode, toggleBarNode) = this.UpdateBaseNavigation();

            //Download button
            UINavigation.Node downloadButtonNode = null;

            // A hidden download button gets no node, so every link to it below falls back to
            // another node through ??.
            if (!detailView.DownloadButton.Hidden)
            {
                downloadButtonNode = this.Navigation.Add(detailView.DownloadButton.ButtonComponent);
            }

            //Change button
            var changeButtonNode = this.Navigation.Add(detailView.ChangeButton.ButtonComponent);

            //Challenge buttons
            UINavigation.Node challengePreviousNode = null;
            UINavigation.Node challengeNextNode = null;
            UINavigation.Node challengeJoinNode = null;

            // With no challenge pages, the previous, next and join nodes all stay null, and the
            // fallback chains skip them.
            if (challengesView.PageView.PageCount > 0)
            {
                challengePreviousNode = this.Navigation.Add(challengesView.PreviousButton.ButtonComponent);
                challengeNextNode = this.Navigation.Add(challengesView.NextButton.ButtonComponent);

                // Only the join button of the page now shown is added. After a page change, the
                // graph has to be rebuilt to pick up the other page's button.
                var page = challengesView.PageView.GetPage(challengesView.PageView.CurrentPage) as ChallengeView;

                if (page.JoinButton.gameObject.activeInHierarchy)
                {
                    challengeJoinNode = this.Navigation.Add(page.JoinButton.ButtonComponent);
                }
            }

            //Content
            var trainingModeToggleBarNode = this.Navigation.Add(view.TrainingModeToggleBar.SelectableComponent);
            var virtualPartnersEditButtonNode = this.Navigation.Add(view.VirtualPartnersView.EditButton.ButtonComponent);
            var releaseButtonNode = this.Navigation.Add(view.StartButton.ButtonComponent);

            toggleBarNode.PushToEnd();

            // Replaces the menu-button default from UpdateBaseNavigation with the start button of
            // the route view.
            this.Navigation.Default = releaseButtonNode;

            //Current values
            currentValuesNode.Set(null, releaseButtonNode, null, changeButtonNode);

            //User view
            userViewNode.Set(null, releaseButtonNode, null, changeButtonNode);

            //Subscription
            if (subscriptionNode != null)
            {
                // The fallback chain picks the first challenge control that exists. With pages but
                // an inactive join button it gives the next button, and with no pages it gives the
                // toggle bar.
                subscriptionNode.Set(null, toggleBarNode, null, challengeNextNode ?? challengeJoinNode ?? challengePreviousNode ?? toggleBarNode);
            }

            //Menu button
            menuButtonNode.Set(null, toggleBarNode, null, challengeNextNode ?? challengeJoinNode ?? challengePreviousNode ?? toggleBarNode);

            //Change button
            changeButtonNode.Set(downloadButtonNode, userViewNode, challengePreviousNode ?? downloadButtonNode, trainingModeToggleBarNode);

            //Download button
            if (downloadButtonNode != null)
            {
                downloadButtonNode.Set(challengeNextNode ?? changeButtonNode, currentValuesNode, changeButtonNode, trainingModeToggleBarNode);
            }

            //Training mode
            trainingModeToggleBarNode.Set(null, changeButtonNode, challengePreviousNode, virtualPartnersEditButtonNode);

            //Virtual partners
            virtualPartnersEditButtonNode.Set(null, trainingModeToggleBarNode, challengePreviousNode, releaseButtonNode);

            //Release button
            releaseButtonNode.Set(toggleBarNode, virtualPartnersEditButtonNode, toggleBarNode, userViewNode);

            //Toggle bar
            toggleBarNode.Set(releaseButtonNode, challengeNextNode ?? challengeJoinNode ?? challengePreviousNode ?? menuButtonNode, releaseButtonNode, null);

            // Repeats the page check so the challenge nodes are only wired when they were created
            // above.
            if (challengesView.PageView.PageCount > 0)
            {
                if (challengePreviousNode != null)
                {
                    challengePreviousNode.Set(changeButtonNode, userViewNode, challengeNextNode, challengeJoinNode ?? releaseButtonNode);
                }

                if (challengeNextNode != null)
                {
                    challengeNextNode.Set(challengePreviousNode, menuButtonNode, downloadButtonNode ?? changeButtonNode, challengeJoinNode ?? toggleBarNode);
                }

                if (challengeJoinNode != null)
                {
                    // The join node is only non-null when pages exist, so its previous and next
                    // neighbours are non-null here.
                    challengeJoinNode.Set(challengePreviousNode, challengeNextNode, null, toggleBarNode);
                }
            }

            this.Navigation.UpdateTopology();
        }

        /// <summary>
        /// Builds the race view's graph. selectedRace, when given, is the race whose list item
        /// should get the focus. The race view is looked up among all children of the screen, not
        /// only under Content.
        /// </summary>
        public void UpdateRaceNavigation(OnlineRaceData selectedRace = null)
        {
            var view = this.GetComponentInChildren<OnlineRacesDashboardViewDesktop>();

            this.Navigation.Clear();
            // Set on every rebuild so that moving through the graph keeps the selected control
            // scrolled into view.
            this.Navigation.BeforeContainerMove = this.OnNavigationUpdated;

            // While any dialog is displayed, the graph is made of the password dialog's input,
            // main button and right button only.
            if (view.DialogsView.IsAnyDialogDisplayed)
            {
                var passwordDialog = view.DialogsView.GetDialog<OnlineRacePasswordDialog>();
                var inputNode = this.Navigation.Add(passwordDialog.PasswordInput.InputFieldComponent);
                var cancelNode = this.Navigation.Add(passwordDialog.MainButton.ButtonComponent);
                var confirmNode = this.Navigation.Add(passwordDialog.RightButton.ButtonComponent);

                inputNode.Set(null, null, null, cancelNode);
                cancelNode.Set(null, inputNode, confirmNode, null);
                confirmNode.Set(cancelNode, inputNode, null, null);

                this.Navigation.UpdateTopology();
                return;
            }

            var (currentValuesNode, userViewNode, subscriptionNode, menuButtonNode, toggleBarNode) = this.UpdateBaseNavigation();

            //Start list button
            UINavigation.Node startListNode = null;

            if (view.RaceDetailView.StartListButton.gameObject.activeInHierarchy)
            {
                startListNode = this.Navigation.Add(view.RaceDetailView.StartListButton.ButtonComponent);
            }

            //Download button
            UINavigation.Node downloadNode = null;

            if (view.RouteDetailView.DownloadButton.gameObject.activeInHierarchy)
            {
                downloadNode = this.Navigation.Add(view.RouteDetailView.DownloadButton.ButtonComponent);
            }

            //Title
            var titleInvisibleButtonNode = this.Navigation.Add(view.TitleInvisibleButton.ButtonComponent);

            //Filter
            var filterStartSortButtonNode = this.Navigation.Add(view.FilterView.StartSortButton.ButtonComponent);
            var filterLengthSortButtonNode = this.Navigation.Add(view.FilterView.LengthSortButton.ButtonComponent);
            var filterAscendingButtonNode = this.Navigation.Add(view.FilterView.AscendingButton.ButtonComponent);
            var filterDescendingButtonNode = this.Navigation.Add(view.FilterView.DescendingButton.ButtonComponent);
            var filterSearchButtonNode = this.Navigation.Add(view.FilterView.SearchButton.ButtonComponent);
            var filterSearchInputNode = this.Navigation.Add(view.FilterView.SearchInput.InputFieldComponent);

            //List
            UINavigation.Node createButtonNode = null;

            // The create button may have been destroyed, so it is checked before a node is added
            // for it. Every link to it falls back through ?? when it is absent.
            if (!view.CreateRaceButton.IsDestroyed())
            {
                createButtonNode = this.Navigation.Add(view.CreateRaceButton.ButtonComponent);
            }

            // Only the items of the page now shown get nodes. Changing the page needs a rebuild.
            var listView = view.ListsPageView.GetPage(view.ListsPageView.CurrentPage) as OnlineRacesListView;
            var listNodes = new List<UINavigation.Node>();
            var selectedItemIndex = -1;

            for (var i = 0; i < listView.VisibleItems.Length; i++)
            {
	            var item = listView.VisibleItems[i];
	            listNodes.Add(this.Navigation.Add(item.SelectableComponent));
	            // Finds the index of the item whose Id matches the selected race. It stays -1 when
	            // there is no selection or the race is not on this page.
	            if (selectedRace != null && selectedRace.Id == ((item as OnlineRaceListItemView).Id))
	            {
		            selectedItemIndex = i;
	            }
            }

            for (var i = 0; i < listNodes.Count; i++)
            {
                // Chains the visible items in list order. The first item has no previous link and
                // the last has no next link. All items share the start list node as their other
                // two neighbours, which may be null.
                listNodes[i].Set(startListNode, i > 0 ? listNodes[i - 1] : null, startListNode, i < listView.VisibleItems.Length - 1 ? listNodes[i + 1] : null);
            }

            var actionButtonNode = null as UINavigation.Node;

            if (view.ActionButton.gameObject.activeInHierarchy)
            {
                actionButtonNode = this.Navigation.Add(view.ActionButton.ButtonComponent);
            }

            toggleBarNode.PushToEnd();

            // These hold the first and last item nodes, despite the names. Both are null for an
            // empty list.
            var firstItemIndex = listNodes.Count > 0 ? listNodes[0] : null;
            var lastItemIndex = listNodes.Count > 0 ? listNodes[listNodes.Count - 1] : null;

            firstItemIndex?.Set(null, filterSearchInputNode, null, null);
            // Sends focus past the end of the list to the create button, then the action button,
            // then the toggle bar, depending on which exist.
            lastItemIndex?.Set(null, null, null, createButtonNode ?? actionButtonNode ?? toggleBarNode);

            //Current values
            currentValuesNode.Set(null, actionButtonNode ?? toggleBarNode, null, startListNode ?? downloadNode ?? actionButtonNode ?? toggleBarNode);

            //User view
            userViewNode.Set(null, actionButtonNode ?? toggleBarNode, null, startListNode ?? downloadNode ?? actionButtonNode ?? toggleBarNode);

            //Subscription
            subscriptionNode?.Set(null, null, null, titleInvisibleButtonNode);

            //Menu button
            menuButtonNode.Set(null, null, null, titleInvisibleButtonNode);

            //Title
            titleInvisibleButtonNode?.Set(null, menuButtonNode, null, filterSearchInputNode);

            //Start list
            if (startListNode != null)
            {
                startListNode.Set(firstItemIndex ?? filterSearchInputNode, userViewNode, firstItemIndex ?? filterStartSortButtonNode, downloadNode ?? actionButtonNode ?? toggleBarNode);
            }

            //Download
            if (downloadNode != null)
            {
                downloadNode.Set(firstItemIndex ?? filterSearchInputNode, startListNode ?? userViewNode, firstItemIndex ?? filterStartSortButtonNode, actionButtonNode ?? currentValuesNode);
            }

            //Toggle bar
            toggleBarNode.Set(actionButtonNode, lastItemIndex, actionButtonNode, null);

            //Filters
            filterStartSortButtonNode.Set(startListNode, titleInvisibleButtonNode, filterLengthSortButtonNode, firstItemIndex);
            filterLengthSortButtonNode.Set(filterStartSortButtonNode, titleInvisibleButtonNode, filterAscendingButtonNode, firstItemIndex);
            filterAscendingButtonNode.Set(filterLengthSortButtonNode, titleInvisibleButtonNode, filterDescendingButtonNode, firstItemIndex);
            filterDescendingButtonNode.Set(filterAscendingButtonNode, titleInvisibleButtonNode, filterSearchButtonNode, firstItemIndex);
            filterSearchButtonNode.Set(filterDescendingButtonNode, titleInvisibleButtonNode, filterSearchInputNode, firstItemIndex);
            filterSearchInputNode.Set(filterSearchButtonNode, titleInvisibleButtonNode, menuButtonNode, firstItemIndex);

            if (createButtonNode != null)
            {
                createButtonNode.Set(toggleBarNode, lastItemIndex ?? filterSearchInputNode, toggleBarNode, actionButtonNode ?? toggleBarNode);
            }

            if (actionButtonNode != null)
            {
                actionButtonNode.Set(toggleBarNode, createButtonNode ?? lastItemIndex ?? filterSearchInputNode, toggleBarNode, userViewNode);
            }

            // Selects the item only when the selected race differs from the last one selected.
            // Rebuilds for the same race therefore leave the current focus alone.
            if (selectedItemIndex > -1 && this.lastSelectedRaceId != selectedRace.Id)
            {
				// The selection is deferred to the coroutine, which waits one frame.
				this.StartCoroutine(this.SelectListItemInCoroutine(listView.VisibleItems[selectedItemIndex].gameObject));
				this.lastSelectedRaceId = selectedRace.Id;
			}

            // Falls back to the title button when the list is empty.
            this.Navigation.Default = firstItemIndex ?? titleInvisibleButtonNode ?? menuButtonNode;
            this.Navigation.UpdateTopology();
        }

        /// <summary>
        /// -1 means no race has been selected through UpdateRaceNavigation yet.
        /// </summary>
        private int lastSelectedRaceId = -1;

        /// <summary>
        /// Yields one frame before selecting, so the selection happens after the rebuild's frame.
        /// </summary>
        private IEnumerator SelectListItemInCoroutine(GameObject item)
        {
            yield return null;
            EventSystem.current.SetSelectedGameObject(item);
        }

        /// <summary>
        /// Runs before the navigation moves. If the selected control sits inside a UIScrollView, it
        /// scrolls that view to the control's rectangle in scroll-content coordinates. Nothing
        /// happens when there is no selected rect, no scroll view, or the position cannot be
        /// resolved.
        /// </summary>
        protected void OnNavigationUpdated()
        {
            var navigatedRect = this.Navigation.Selected.Rect;
            var scrollView = navigatedRect?.GetComponentInParent<UIScrollView>();

            if (scrollView != null && navigatedRect.TryGetPositionInParent(scrollView.Content, out var position))
            {
                var normalizedRect = new Rect(position, navigatedRect.Size);
                scrollView.ScrollTo(normalizedRect, false);
            }
        }

        #endregion
    }
}
