/*
 * Lays out the online-race dashboard for desktop. It adds the race and route detail panels, a
 * create-race button, and an invisible button over the title bar that serves as a keyboard
 * navigation target. It keeps the desktop dashboard's race navigation in step with this view,
 * calling UpdateRaceNavigation when the list page changes, when the all-races list's visible items
 * change, or when the selected race changes. The arrow keys page through the lists only while
 * navigation focus is on the invisible title button.
 */
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route;
using System;
using System.Collections;
using UnityEngine;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine.UI;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Common.Dashboard;
using Sydenor.UI.Common;
using Sydenor.Backend.Api;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewDesktop : OnlineRacesDashboardViewBase
    {
        /// <summary>
        /// This button takes no pointer hits. It exists so navigation can select it, and
        /// LayoutChildren keeps it placed over the title pager.
        /// </summary>
        public UIButton TitleInvisibleButton { get; private set; }

        /// <summary>
        /// Holds the last list page seen, so the page listener rebuilds navigation only when the
        /// page really changes.
        /// </summary>
        int currentPage = 0;
        /// <summary>
        /// Set to Time.time on each page change made with the arrow keys.
        /// </summary>
        protected double lastInputTime = 0;

        protected override void Start()
        {
            base.Start();

            AllRacesList.OnVisibleItemsChanged.AddListener(() =>
            {
                // Navigation is rebuilt only while this view is the dashboard's current view.
                if (Controller.DashboardController.View.CurrentView == transform)
                {
                    (Controller.DashboardController.View as DashboardScreenDesktop).UpdateRaceNavigation(null);
                }
            });
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Assigns the detail views that the base Update needs.
            RaceDetailView = UIRect.Create<OnlineRaceDetailViewDesktop>(transform, "RaceDetailView");
            RaceDetailView.Size = new Vector2(447, 224);
            RaceDetailView.DashboardController = Controller;

            RouteDetailView = UIRect.Create<RouteDetailViewBase>(transform, "RouteDetailView");
            RouteDetailView.Size = new Vector2(447, 224);

            TitleInvisibleButton = UIRect.Create<UIButton>(transform, "TitleInvisibleButton");
            TitleInvisibleButton.BackgroundColor = Colors.Clear;
            TitleInvisibleButton.RaycastTarget = false;

            ListsPageView.OnValueChanged.AddListener(v =>
            {
                if (currentPage != ListsPageView.CurrentPage)
                {
                    (Controller.DashboardController.View as DashboardScreenDesktop).UpdateRaceNavigation(null);
                    currentPage = ListsPageView.CurrentPage;
                }
            });

            CreateRaceButton = ButtonFactory.CreateBlue(transform, "Create race", size: ButtonSize.Plain, style: ButtonStyle.Plain);
            CreateRaceButton.OnClick.AddListener(Controller.CreateOnlineRace);

            // Makes the dialog host the last sibling, so dialogs draw above the detail panels and
            // the create button added after the base Initialize.
            DialogsView.SetAsLastSibling();
        }

        protected override void Update()
        {
            base.Update();

            CheckPagerNavigation();

            // A change in the selected race is noticed here and leads to a navigation rebuild on
            // the next frame.
            if (selectedRace != Controller.SelectedRace)
            {
                selectedRace = Controller.SelectedRace;
                StartCoroutine(UpdateNavigationInNextFrame());
            }
        }

        protected virtual void CheckPagerNavigation()
        {
            // The arrow keys work only while navigation focus is on the invisible title button.
            if ((Controller.DashboardController.View as DashboardScreenDesktop).Navigation.Selected?.Rect == TitleInvisibleButton)
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    lastInputTime = Time.time;
                    ShowPreviousPage();
                }
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    lastInputTime = Time.time;
                    ShowNextPage();
                }
            }
        }

        public IEnumerator UpdateNavigationInNextFrame()
        {
            // Waits one frame, so the panels and action button switched on in Update are in place
            // before navigation is rebuilt.
            yield return null;
            (Controller.DashboardController.View as DashboardScreenDesktop).UpdateRaceNavigation(Controller.SelectedRace);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The view takes half of its parent's width and the full height.
            Size = new Vector2(ParentSize.x / 2, ParentSize.y);
            Layout(0.5f, 0, 0, 0, 0, 0, 0, 0);

            RaceDetailView.Layout(0.5f, 0.5f, 1, 1, 0, 0, 20, 70);
            RouteDetailView.Layout(0.5f, 0.5f, 1, 0, 0, 0, 20, 20);

            TitlesPageView.Layout(0.5f, 0.5f, 0, 0, 20, 0, 0, 518);
            FilterView.Layout(0.5f, 0.5f, 0, 0, 20, 0, 0, 438);
            ListsPageView.Layout(0.5f, 0.5f, 0, 0, 20, 0, 0, 358);

            TitleInvisibleButton.Size = TitlesPageView.Size;
            TitleInvisibleButton.Position = TitlesPageView.Position;
            // The radius is half the shorter side. A 447x42 title bar gives 21, which makes a pill
            // shape.
            TitleInvisibleButton.CornerRadius = Vector4.one * Math.Min(TitleInvisibleButton.Width, TitleInvisibleButton.Height) * 0.5f;

            // The create button is placed only while it still exists, positioned from the list
            // pager's bottom edge with an offset of 10.
            if (!CreateRaceButton.IsDestroyed())
            {
                CreateRaceButton.Center = ListsPageView.Center;
                CreateRaceButton.Top = ListsPageView.Bottom + 10;
            }
        }
    }
}
