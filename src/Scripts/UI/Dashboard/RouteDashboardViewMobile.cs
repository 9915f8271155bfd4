/*
 * Lays out the mobile route dashboard: the route detail, virtual partners and challenges panels
 * sit side by side in a horizontally scrolling, rounded strip. The training/race toggle is moved
 * inside the route detail panel. Layout runs in two passes. LayoutChildren sizes the scroll view
 * and fits content to its minimum width; one frame later, the toggle is anchored and the fitter
 * switches to preferred width.
 */
using System.Collections;
using Sydenor.UI.Common;
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.ChangeRoute;
using UnityEngine.UI;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.VirtualPartners;

namespace Sydenor.UI.Dashboard
{
	public class RouteDashboardViewMobile : RouteDashboardViewBase
	{
	    private UIScrollView scrollView;
	    private ContentSizeFitter contentSizeFitter;
        
        protected override void Initialize()
        {
            base.Initialize();

            scrollView = Create<UIScrollView>(transform);
            scrollView.Vertical = false;
            scrollView.Viewport.SetCornerRadius(16);
            // The scroll view moves only horizontally, and its horizontal scrollbar object is
            // destroyed, so no bar is shown.
            Object.Destroy(scrollView.HorizontalScrollBar.gameObject);

            var layoutGroup = scrollView.Content.AddComponent<HorizontalLayoutGroup>();
            contentSizeFitter = scrollView.Content.AddComponent<ContentSizeFitter>();
            layoutGroup.spacing = 40;
            // Children keep their own sizes; the group only places them in a row 40 units apart.
            layoutGroup.childControlHeight = false;
            layoutGroup.childControlWidth = false;
            layoutGroup.childForceExpandHeight = false;
            layoutGroup.childForceExpandWidth = false;
            
            RouteDetailView = Create<RouteDetailViewMobile>(scrollView.Content.transform);
            RouteDetailView.Size = new Vector2(447, 230);
            Controller.RouteDetailController = RouteDetailView.Controller;

            // The toggle bar now lives inside the route detail panel rather than directly under
            // this view.
            TrainingModeToggleBar.Parent = RouteDetailView.transform;
            
            VirtualPartnersView.Parent = scrollView.Content.transform;
            
            ChallengesView = Create<ChallengesViewMobile>(scrollView.Content.transform);
        }
        
        

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Content is fitted to its minimum width first; LayoutInNextFrame switches it to
            // preferred width a frame later.
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
            Size = ParentSize;
            Layout(0, 0, 0, 0, 0, 0, 0, 0);
            
            // Insets are 45 on each side and 134 at top and bottom, so width loses 90 and height
            // loses 268. For example, a 1920x1080 parent gives a 1830x812 scroll view.
            scrollView.Width = Width-90;
            scrollView.Height = Height - 268;
            scrollView.Left = 45;
            scrollView.Right = Width - 45;
            scrollView.Top = 134;
            scrollView.Bottom = Height - 134;

            // The toggle matches the width of the detail panel it was moved into.
            TrainingModeToggleBar.Width = RouteDetailView.Width;
            
            StartCoroutine(LayoutInNextFrame());
        }
        
        private IEnumerator LayoutInNextFrame()
        {
            // Everything below runs one frame after LayoutChildren. Each LayoutChildren call
            // starts another such coroutine.
            yield return null;
            
            TrainingModeToggleBar.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
	}
}
