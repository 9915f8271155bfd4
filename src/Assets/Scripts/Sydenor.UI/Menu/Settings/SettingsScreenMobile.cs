/*
 * Mobile settings screen: a wider scroll view placed directly under the title and sized from the
 * title's measured height, with no focus navigation.
 */
using Caliburn.Micro;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Settings {
    public class SettingsScreenMobile : SettingsScreenBase {
        protected override SettingsViewBase CreateSettingsView() {
            return Create<SettingsViewMobile>(settingsScrollView.Content.transform);
        }

        protected override TitleViewBase CreateTitleView() {
            return Create<TitleViewMobile>(transform);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            settingsScrollView.Width = 768f;
            // For Height 1334 and a title 100 high, the scroll view is 1334 - 100 - 50 = 1184
            // tall.
            settingsScrollView.Height = Height - titleView.GetHeight() - 50f;
            settingsScrollView.Layout(0.5f, 0f, 0.5f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
            settingsScrollView.Content.Width = settingsScrollView.Width;

            StartCoroutine(LayoutInNextFrame());
        }
    }
}
