/*
 * Builds the settings screen shared by desktop and mobile: a title bar with a close button over a
 * scroll view whose content holds the settings view. Subclasses supply the concrete views and size
 * the scroll view, then start LayoutInNextFrame so the scroll content takes the settings view's
 * final height. The controller made in Awake is passed to the settings view's controller in
 * Initialize.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Screens;
using System.Collections;

namespace Sydenor.UI.Menu.Settings {
    public abstract class SettingsScreenBase : ScreenWithBackground {
        protected UIScrollView settingsScrollView;
        protected TitleViewBase titleView;
        protected SettingsViewBase settingsView;

        private SettingsScreenController controller;

        protected abstract TitleViewBase CreateTitleView();

        protected abstract SettingsViewBase CreateSettingsView();

        public override float ScreenScale => UserSettings.UIScale;
        
        protected override void Awake() {
            base.Awake();
            controller = AddComponent<SettingsScreenController>();
        }

        /// <summary>
        /// The generic helper picks which subclass to build; the desktop type is given twice.
        /// </summary>
        public static SettingsScreenBase CreateScreen() {
            return CreateScreen<SettingsScreenBase,
                    SettingsScreenDesktop,
                    SettingsScreenMobile,
                    SettingsScreenDesktop>();
        }

        protected override void Initialize() {
            base.Initialize();
            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Other.Get("menuInRideSettings"));
            // Analytics are sent before Close; settingsView is only read on click, after
            // Initialize has assigned it.
            titleView.CloseButtonAction = () => {
                settingsView.Controller.Analytics.Send();
                Close();
            };

            settingsScrollView = ScrollViewFactory.Create(transform);
            settingsScrollView.name = "settingsScrollView";
            settingsScrollView.SetCornerRadius(16f);
            settingsScrollView.BackgroundColor = Colors.White15;

            // Must come after the scroll view exists, since both subclasses parent the settings
            // view to its content.
            settingsView = CreateSettingsView();
            settingsView.Controller.ScreenController = controller;

            settingsScrollView.ScrollRectComponent.horizontal = false;
            Destroy(settingsScrollView.VerticalScrollBar.gameObject);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
        }

        protected IEnumerator LayoutInNextFrame() {
            // Waiting for the end of the frame lets the layout group and size fitter of
            // SettingsViewBase size the view before its height is copied into the scroll content.
            yield return new WaitForEndOfFrame();
            settingsView.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            settingsScrollView.Content.Height = settingsView.Height;
        }
    }
}
