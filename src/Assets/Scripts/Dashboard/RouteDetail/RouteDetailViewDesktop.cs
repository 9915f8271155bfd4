/*
 * Desktop route detail panel that adds a blue change button to the base view. A click goes through
 * the controller's ChangeRoute to its ChangeRouteAction.
 */
using Sydenor.UI.Common.Dashboard;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewDesktop : RouteDetailViewBase
    {
        public UIButton ChangeButton { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            ChangeButton = ButtonFactory.CreateBlue(transform, I18n.Dashboard.Get("changeButton"));
            // When Controller is null the click does nothing.
            ChangeButton.OnClick.AddListener(() => Controller?.ChangeRoute());
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ChangeButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
        }
    }
}
