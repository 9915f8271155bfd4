namespace PeldaRia.UI.Controller
{
    // Published by ScreensController when a screen comes on top: pushed, or uncovered by a pop.
    public class ScreenAppearedMessage
    {
        public UIScreen Screen { get; private set; }

        public bool Pushed { get; private set; }

        public ScreenAppearedMessage(UIScreen screen, bool pushed)
        {
            Screen = screen;
            Pushed = pushed;
        }
    }
}
