/*
 * Desktop settings screen: gives the scroll view a fixed width and adds UINavigation focus
 * movement across the close button and every settings control. The settings view's controller
 * calls UpdateNavigation through NavigationInit to rebuild the navigation graph. Every focus
 * change scrolls the newly selected control into view.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Menu.Settings {
    public class SettingsScreenDesktop : SettingsScreenBase {

        private UINavigation navigation;

        protected override TitleViewBase CreateTitleView() {
            return Create<TitleViewDesktop>(transform);
        }

        protected override SettingsViewBase CreateSettingsView() {
            return Create<SettingsViewDesktop>(settingsScrollView.Content.transform);
        }

        protected override void Initialize() {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
            navigation.FocusChanged = OnSelectedGameObjectChanged;
            // UpdateNavigation runs when the settings view's controller invokes NavigationInit,
            // not here.
            settingsView.Controller.NavigationInit = UpdateNavigation;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            settingsScrollView.Width = 368f;
            // At Height 1080 the scroll view is 888 tall; the 96 passed to Layout below is half of
            // the 192 taken off.
            settingsScrollView.Height = Height - 192f;
            settingsScrollView.Layout(0.5f, 0f, 0.5f, 0f, 0f, 96f, 0f, 0f);
            settingsScrollView.Content.Width = settingsScrollView.Width;

            StartCoroutine(LayoutInNextFrame());
        }

        private void UpdateNavigation() {
            // Clearing first lets repeated calls rebuild the graph instead of adding the same
            // controls again.
            navigation.Clear();

            var close = navigation.Add(titleView.CloseButton.ButtonComponent);
            var powerDropdown = navigation.Add(settingsView.PowerUnitDropdown.ButtonComponent);
            var pause = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
            var cameraDistance = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
            var graphics = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
            var video = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
            var warmUp = navigation.Add(settingsView.EnableWarmUpToggle.ToggleComponent);
            var coolDown = navigation.Add(settingsView.EnableCoolDownToggle.ToggleComponent);
            var sound = navigation.Add(settingsView.EnableSoundsToggle.ToggleComponent);
            var uiScale = navigation.Add(settingsView.UIScaleDropdown.ButtonComponent);
            var realityLevel = navigation.Add(settingsView.RealityLevelDropdown.ButtonComponent);

            // The controls form one left-right chain from close to reality level. Up from any
            // control returns to close, and only close has a down link.
            close.Set(down: powerDropdown, right: powerDropdown);
            powerDropdown.Set(left: close, up: close, right: pause);
            pause.Set(left: powerDropdown, up: close, right: cameraDistance);
            cameraDistance.Set(left: pause, up: close, right: graphics);
            graphics.Set(left: cameraDistance, up: close, right: video);
            video.Set(left: graphics, up: close, right: warmUp);
            warmUp.Set(left: video, up: close, right: coolDown);
            coolDown.Set(left: warmUp, up: close, right: sound);
            sound.Set(left: coolDown, up: close, right: uiScale);
            uiScale.Set(left: sound, up: close, right: realityLevel);
            realityLevel.Set(left: uiScale, up: close);

            // Default is set again after UpdateTopology so close is still the default once the
            // topology update has run.
            navigation.Default = close;
            navigation.UpdateTopology();
            navigation.Default = close;
        }

        private void OnSelectedGameObjectChanged() {
            var rect = navigation.Selected.Rect;
            // The selection may have no rect, or the control may sit outside a scroll view; either
            // case skips scrolling.
            var scrollView = rect?.GetComponentInParent<UIScrollView>();
            if (scrollView != null && rect.TryGetPositionInParent(scrollView.Content, out var position)) {
                // Pads the target by 5 on each side: a 100x40 rect at (20,30) becomes 110x50 at
                // (15,25), so the control does not end up flush with the scroll edge.
                var rectInScrollView = new Rect(position + new Vector2(-5, -5), rect.Size + new Vector2(10, 10));
                scrollView.ScrollTo(rectInScrollView, animated: false);
            }
        }
    }
}
