/*
 * Lays out the desktop route dashboard in half the parent's width and its full height. The route
 * detail and challenges panels are built at a fixed 447 width, and the detail panel's controller
 * is handed to the view controller. Whenever the challenges pager moves to a different page, the
 * dashboard's route navigation is refreshed.
 */
using Sydenor.UI.Common;
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.VirtualPartners;

namespace Sydenor.UI.Dashboard
{
	public class RouteDashboardViewDesktop : RouteDashboardViewBase
	{
        /// <summary>
        /// Last challenges page seen, so route navigation updates only on a real page change and
        /// not on every value change.
        /// </summary>
        private int currentPage;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            RouteDetailView = Create<RouteDetailViewDesktop>(transform);
            RouteDetailView.Size = new Vector2(447, 224);
            // The view controller's SetRoute and SetRouteDetail push info and detail through this
            // controller.
            Controller.RouteDetailController = RouteDetailView.Controller;
            
            ChallengesView = Create<ChallengesViewDesktop>(transform);
            ChallengesView.Size = new Vector2(447, 281);
            (ChallengesView as ChallengesViewDesktop).PageView.OnValueChanged.AddListener(v =>
            {
                if (currentPage != (ChallengesView as ChallengesViewDesktop).PageView.CurrentPage)
                {
                    (Controller.DashboardController.View as DashboardScreenDesktop).UpdateRouteNavigation();
                    currentPage = (ChallengesView as ChallengesViewDesktop).PageView.CurrentPage;
                }
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // For example, a 1920x1080 parent gives a 960x1080 dashboard.
            Size = new Vector2(ParentSize.x/2, ParentSize.y);
            Layout(0, 0, 0, 0, 0, 0, 0, 0);
            
            RouteDetailView.Layout(0.5f, 0.5f, 1, 1, 0, 0, 20, 70);
            
            ChallengesView.Layout(0.5f, 0.5f, 0, 1, 20, 0, 0, -44);

            VirtualPartnersView.Layout(0.5f,0.5f,1f,0f,0,74,20,0);

            TrainingModeToggleBar.Width = 447;
            TrainingModeToggleBar.Layout(0.5f,0.5f,1f,0.5f,0,0,20,0);
        }
    }
}
