/*
 * Builds the mobile layout of the online races dashboard. Initialize reshapes the shared lists
 * page, adds race and route detail panels, and adds a round create-race button that calls the
 * controller. LayoutChildren places these together with the base class's title, list and filter
 * views. Base initialization and layout run first, so the pieces they create exist before this
 * class changes or places them.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewMobile : OnlineRacesDashboardViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            ListsPageView.Height = 240;
            ListsPageView.CornerRadius = new Vector4(0, 0, 16, 16);
            // Children of the lists page are clipped to its partly rounded shape.
            ListsPageView.MaskChildren = true;

            RaceDetailView = UIRect.Create<OnlineRaceDetailViewMobile>(transform);
            RaceDetailView.DashboardController = Controller;
            RaceDetailView.Size = new Vector2(447, 150);

            RouteDetailView = UIRect.Create<OnlineRaceRouteDetailViewMobile>(transform);
            RouteDetailView.Size = new Vector2(447, 150);

            CreateRaceButton = ButtonFactory.CreateBlue(transform, null,
                Resources.Load<Sprite>("Images/Icons/icon-plus"),
                ButtonSize.Plain, ButtonStyle.Round);
            CreateRaceButton.OnClick.AddListener(Controller.CreateOnlineRace);

            // Moved to last sibling after the new panels are added, so the dialogs draw above
            // them.
            DialogsView.SetAsLastSibling();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = ParentSize;
            CreateRaceButton.Size = new Vector2(66, 66);
            // Half of the 66 width gives a 33 radius, which makes a circle, and the icon is set to
            // 33 by 33.
            CreateRaceButton.SetCornerRadius(CreateRaceButton.Width / 2);
            CreateRaceButton.Image.Size = new Vector2(CreateRaceButton.Width / 2, CreateRaceButton.Height / 2);
            CreateRaceButton.Image.Layout(.5f,.5f,.5f,.5f,0,0,0,0);

            RaceDetailView.Layout(.5f,.5f,1,.5f,0,0,20,158);
            RouteDetailView.Layout(.5f,.5f,1,.5f,0,182,20,0);

            TitlesPageView.Layout(.5f,.5f,0,.5f,20,0,0,266);
            ListsPageView.Layout(.5f,.5f,0,.5f,20,92,0,0);
            FilterView.Layout(.5f,.5f,0,.5f,20,0,0,186);

            // Set after ListsPageView is laid out, so the button centers on that panel's newly
            // computed bottom-right corner.
            CreateRaceButton.CenterX = ListsPageView.Right;
            CreateRaceButton.CenterY = ListsPageView.Bottom;
        }
    }
}
