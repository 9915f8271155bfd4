/*
 * Turns a quality level (0 Low, 1 Normal, 2 High) into a target screen resolution. The width comes
 * from a fixed table and the height follows the aspect ratio of the largest display mode.
 */
using UnityEngine;
using System.Linq;

namespace Sydenor.UI
{
	public static class GraphicsQuality
    {
		public const int Low = 0;
		public const int Normal = 1;
        public const int High = 2;

        static readonly int MaxScreenWidth = Screen.width;
        static readonly int MaxScreenHeight = Screen.height;

        /// <summary>
        /// Replaces the current screen size with the last entry of Screen.resolutions when that
        /// list is non-empty, and treats that entry as the maximum.
        /// </summary>
        static GraphicsQuality()
        {
            var resolutions = Screen.resolutions;
            if (resolutions != null && resolutions.Length > 0)
            {
                var maxRes = resolutions.Last();
                MaxScreenWidth = maxRes.width;
                MaxScreenHeight = maxRes.height;
            }
        }

        private static int[] screenWidths = new int[] { 1024, 1440, 1920 };
        /// <summary>
        /// level indexes screenWidths directly, so a value outside 0 to 2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static Vector2Int GetScreenResolution(int level)
        {
            var width = screenWidths[level];

            // With no known screen size it falls back to 4:3, so 1024 gives 1024x768.
            if (MaxScreenWidth == 0 || MaxScreenHeight == 0)
            {
                return new Vector2Int(width, width * 3 / 4);
            }

            if (width > MaxScreenWidth)
            {
                return new Vector2Int(MaxScreenWidth, MaxScreenHeight);
            }

            // Example: a maximum of 2560x1440 at level 2 gives a ratio of 1.778 and a height of
            // round(1920 / 1.778) = 1080. A 1366-wide maximum would return that maximum from the
            // branch above.
            var targetRatio = (float)MaxScreenWidth / (float)MaxScreenHeight;
            var height = Mathf.RoundToInt(width / targetRatio);
            return new Vector2Int(width, height);
        }
    }
}
