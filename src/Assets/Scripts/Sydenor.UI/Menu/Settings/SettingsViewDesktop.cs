using UnityEngine;

namespace Sydenor.UI.Menu.Settings {
    public class SettingsViewDesktop : SettingsViewBase {
        // Two columns (label, control) in the 368 wide scroll view of the desktop screen.
        protected override Vector2 GetGridCellSize() {
            return new Vector2(175f, 44f);
        }
    }
}
