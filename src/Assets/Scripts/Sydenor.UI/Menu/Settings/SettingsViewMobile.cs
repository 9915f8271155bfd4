using UnityEngine;

namespace Sydenor.UI.Menu.Settings {
    public class SettingsViewMobile : SettingsViewBase {
        // Two columns (label, control) in the 768 wide scroll view of the mobile screen.
        protected override Vector2 GetGridCellSize() {
            return new Vector2(360f, 44f);
        }
    }
}
