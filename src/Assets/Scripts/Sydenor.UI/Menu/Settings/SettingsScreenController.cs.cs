/*
 * Registers settings as the crash handler's screen name when the controller awakes.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Menu.Settings {
    public class SettingsScreenController : BaseScreenController {
        protected override void Awake() {
            base.Awake();
            SetCrashHandlerScreenName("settings");
        }
    }
}
