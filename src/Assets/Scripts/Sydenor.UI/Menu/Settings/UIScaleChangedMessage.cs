namespace Sydenor.UI.Menu.Settings {
    // Published when the user changes the UI scale; the handlers read the new scale from the user's settings.
    public class UIScaleChangedMessage {
    }
}
