/*
 * Builds the activity detail screen on the desktop-style title, info, route, zones and rating
 * views, and adds a separate upload-status panel. It also keeps a directional focus graph
 * (UINavigation) over the screen's buttons. The graph is rebuilt from scratch whenever the import
 * state, rating view or route detail is set, because those calls can add, remove or reveal
 * buttons. The back button is the default focus.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenAppleTv: ActivityDetailScreenBase
    {
        private UINavigation navigation;
        private ActivityImportStateViewBase importStateView;
        
        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewDesktop>();
        }

        protected override ActivityInfoViewBase CreateActivityInfoView()
        {
            return Create<ActivityInfoViewDesktop>();
        }

        protected override ActivityRouteViewBase CreateRouteView()
        {
            return Create<ActivityRouteViewDesktop>();
        }

        protected override ActivityZonesViewBase CreateZonesView()
        {
            return Create<ActivityZonesViewDesktop>();
        }

        protected override ActivityRatingViewBase CreateRatingView()
        {
            return Create<ActivityRatingViewDesktop>();
        }

        /// <summary>
        /// Virtual so the desktop screen can supply its own import-state panel while keeping
        /// everything else.
        /// </summary>
        protected virtual ActivityImportStateViewBase CreateImportStateView()
        {
            return Create<ActivityImportStateViewAppleTv>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            // Created after base.Initialize, so the title, zones, route and rating views already
            // exist when navigation is later built.
            importStateView = CreateImportStateView();

            navigation = AddComponent<UINavigation>();
        }

        public override void SetImportState(ActivityImportState state, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            importStateView.Set(state, activityId, showTrainingDiaryAction, reuploadAction);
            
            UpdateNavigation();
        }

        public override void SetRatingView(Action<int> ratingChangedAction)
        {
            base.SetRatingView(ratingChangedAction);
            
            UpdateNavigation();
        }

        public override void SetRouteDetail(int rating, double length, double averageSlope, double maxSlope, double routeRecord, bool isFavourite, 
            int videoQuality, PeldaRia.Utils.Units.UnitSystem unitSystem, Backend.Route.Info.RouteCertification certification, string backgroundUrl, string profileUrl, 
            Action<bool> favouriteAction)
        {
            base.SetRouteDetail(rating, length, averageSlope, maxSlope, routeRecord, isFavourite, videoQuality, unitSystem, certification, 
                backgroundUrl, profileUrl, favouriteAction);
            
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The zones, rating and import-state panels are placed after the base has positioned
            // the title, info and route views.
            activityZones.Layout(0.5f, 0f, 1f, 0f, 0f, 509f, 20f);

            ratingView.Layout(0.5f, 0f, 0f, 0f, 20f, 304f);
            
            importStateView.Layout(0.5f, 0f, 0f, 0f, 20f, 509f);
        }

        private void UpdateNavigation()
        {
            // Clearing first keeps nodes from earlier rebuilds from lingering when buttons appear
            // or disappear.
            navigation.Clear();

            var backNode = navigation.Add(title.CloseButton.ButtonComponent);
            var prevNode = navigation.Add(activityZones.PrevButton.ButtonComponent);
            var nextNode = navigation.Add(activityZones.NextButton.ButtonComponent);
            // The favourite node is added only when the route view has a favourite button. The
            // action-button node is added only when the panel's button exists and is visible.
            // Either may be null, and the links below route around a missing one.
            var favouriteNode = routeView.FavouriteButton != null ? navigation.Add(routeView.FavouriteButton.ButtonComponent) : null;
            var actionButtonNode = importStateView.ActionButton != null && !importStateView.ActionButton.Hidden ? navigation.Add(importStateView.ActionButton.ButtonComponent) : null;
            var firstRatingNode = navigation.Add(ratingView.GetFirstButton());

            firstRatingNode.Set(left: nextNode);

            // Down from back goes to favourite if present, otherwise to the action button.
            backNode.Set(down: favouriteNode ?? actionButtonNode);
            favouriteNode?.Set(up: backNode, down: firstRatingNode);
            actionButtonNode?.Set(up: firstRatingNode);
            
            // The rating view wires its own buttons, using the favourite node (or back) and the
            // action node (or next) as the neighbouring nodes.
            ratingView.SetupNavigation(navigation, favouriteNode ?? backNode, actionButtonNode ?? nextNode );

            favouriteNode?.Set(left: nextNode);
            if (actionButtonNode != null && actionButtonNode)
            {
                actionButtonNode.Set(left: nextNode);
            }

            nextNode.Set(left: prevNode, up: backNode);
            nextNode.Set(right: firstRatingNode);
            prevNode.Set(up: backNode, right: nextNode);
            
            // Back is the initial focus, and UpdateTopology applies all the links set above.
            navigation.Default = backNode;
            navigation.UpdateTopology();
        }
    }
}
