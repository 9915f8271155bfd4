// Stand-in for UnityEngine's Screen (headless): the size, dpi and orientation of a screen that is not there;
// settable (also by the start program), with root canvases following a change of size.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class Screen
    {
        static int widthValue = 1920;
        static int heightValue = 1080;

        public static int width => widthValue;
        public static int height => heightValue;
        public static float dpi { get; set; } = 96f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>The modes of the display: the one it is in.</summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = widthValue, height = heightValue } };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            fullScreen = fullscreen;
            if (width == widthValue && height == heightValue) return;
            widthValue = Math.Max(1, width);
            heightValue = Math.Max(1, height);
            RectTransform.ScreenResized();
        }
    }
}
