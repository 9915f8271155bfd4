/*
 * Overlay-style screen whose Initialize adds an Image tinted Colors.Black90 as its background.
 */
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Screens {
    public class OverlayScreen : BaseScreen {
        protected override void Initialize() {
            base.Initialize();
            this.Style = ScreenStyle.Overlay;
            this.AddComponent<Image>().color = Colors.Black90;
        }
    }
}
