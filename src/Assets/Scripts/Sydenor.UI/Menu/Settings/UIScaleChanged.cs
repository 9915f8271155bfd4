namespace Sydenor.UI.Menu.Settings {
    // The user changed the UI scale (UserSettingsData.UIScale): screens lay themselves out again.
    public class UIScaleChangedMessage {
    }
}
