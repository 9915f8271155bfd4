/*
 * Shared frame for menu screens. It creates a desktop title whose close action sends analytics
 * before closing, plus a full-size content area that stacks two centred horizontal rows for
 * subclasses to fill. LayoutChildren reapplies the row settings on each pass. Start builds the
 * navigation map through the virtual CreateNavigationMap and then updates its topology, so
 * subclasses only add and link nodes.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Menu
{
    public class MenuScreenBase : ScreenWithBackground
    {
        #region Fields
        protected TitleViewBase title;
        private UIRect content;
        private VerticalLayoutGroup screenLayout;
        private HorizontalLayoutGroup topRowLayout;
        private HorizontalLayoutGroup bottomRowLayout;
        protected UIRect topRow;
        protected UIRect bottomRow;
        protected UINavigation Navigation;
        /// <summary>
        /// Assigned by subclasses, usually in Awake. The title's close action reads
        /// Controller.Analytics, so the controller must be set before the screen is closed.
        /// </summary>
        public MenuScreenControllerBase Controller { get; protected set; }
        #endregion

        /// <summary>
        /// Scales the screen with the user's UI scale setting.
        /// </summary>
        public override float ScreenScale => UserSettings.UIScale;
        #region UIComponent

        protected override void Start()
        {
            base.Start();
            // Builds the navigation in Start, after the subclass has created its buttons, so the
            // map can reference them.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();           

            content = UIRect.Create<UIRect>(transform);

            title = UIRect.Create<TitleViewDesktop>(transform);
            title.SetTitle(string.Empty);
            title.CloseButtonAction = () =>
            {
                // Pending menu analytics are sent before the screen closes.
                Controller.Analytics.Send();
                Close();
            };
            // Gives the close button initial selection in the EventSystem, matching the navigation
            // default used by the subclass.
            title.CloseButton.ButtonComponent.Select();

            screenLayout = content.AddComponent<VerticalLayoutGroup>();

            topRow = UIRect.Create<UIRect>(content.transform);
            topRowLayout = topRow.AddComponent<HorizontalLayoutGroup>();


            bottomRow = UIRect.Create<UIRect>(content.transform);
            bottomRowLayout = bottomRow.AddComponent<HorizontalLayoutGroup>();
            Navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            
            
            content.Width = Width;
            content.Height = Height;

            screenLayout.childForceExpandHeight = false;
            screenLayout.spacing = 30;
            screenLayout.childAlignment = TextAnchor.MiddleCenter;


            SetButtonsRowLayout(topRowLayout);
            SetButtonsRowLayout(bottomRowLayout);
        }

        /// <summary>
        /// The rows leave child sizes alone, so each tile keeps the size it sets for itself. Tiles
        /// are spaced 30 apart and centred in the row.
        /// </summary>
        private void SetButtonsRowLayout(HorizontalLayoutGroup row)
        {
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 30;
            row.childAlignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// Subclasses call this base first, because it empties the map before they add their nodes.
        /// </summary>
        protected virtual void CreateNavigationMap()
        {
            Navigation.Clear();
        }

        protected virtual void UpdateNavigation()
        {
            CreateNavigationMap();
            Navigation.UpdateTopology();
        }
        #endregion
    }
}
