/*
 * Loads the app's UI fonts from Resources on first use and keeps them in a static cache, so each
 * font is loaded at most once per key. The three font properties go through the string-keyed
 * GetFont. GetFont(int, FontTypeFace) maps a size and typeface to one of those fonts, and the size
 * constants are plain values shared by UI code.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI
{
    public static class Fonts
    {
        /// <summary>
        /// Resource path relative to a Resources folder; {0} takes one of the keys below, giving
        /// for example "Fonts/WorkSans-Bold".
        /// </summary>
        private const string FontResourcesPathFormat = "Fonts/{0}";
		private const string WorkSansBlackKey = "WorkSans-Black";
        private const string WorkSansBoldKey = "WorkSans-Bold";
        private const string DriveMonoExtraBoldKey = "DriveMono-Extrabold";

        public const int TinySize = 12;
        public const int SmallSize = 14;
        public const int RegularSize = 16;
        public const int LargeSize = 19;
        public const int XLargeSize = 25;

        public const int XXLargeSize = 36;
        public const int HugeSize = 54;

        public const int ScreenTitleSize = 36;
        /// <summary>
        /// Tied to XLargeSize, so changing that constant also changes view titles.
        /// </summary>
        public const int ViewTitleSize = XLargeSize;
        public const int SplitDistanceSize = 28;
        public const int SplitRiderNameSize = 28;
        public const int CurrentPowerSize = 40;
        public const int CurrentValueSize = 18;
        public const int UserViewTitleSize = 28;
        public const int StatisticsMainValueSize = 34;
        public const int StatisticsTitleSize = 24;

        private static readonly Dictionary<string, Font> fontCache = new Dictionary<string, Font>();

        public static Font WorkSansBold
        {
            get { return GetFont(WorkSansBoldKey); }
        }

        public static Font WorkSansBlack
        {
            get { return GetFont(WorkSansBlackKey); }
        }

        public static Font DriveMonoExtraBold
        {
            get { return GetFont(DriveMonoExtraBoldKey); }
        }

        /// <summary>
        /// The key is stored whatever Resources.Load returns, including null when no font is found,
        /// so a missing font is not looked up again on later calls.
        /// </summary>
        private static Font GetFont(string fontName)
        {
            if (fontCache.ContainsKey(fontName))
            {
                return fontCache[fontName];
            }
            var font = Resources.Load<Font>(string.Format(FontResourcesPathFormat, fontName));
            fontCache.Add(fontName, font);
            return font;
        }

        /// <summary>
        /// Monospaced ignores the size. Proportional switches at LargeSize, so 16 gives
        /// WorkSansBold while 19 or 25 gives WorkSansBlack. Any other typeface value returns null.
        /// </summary>
        public static Font GetFont(int fontSize, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            if (typeFace == FontTypeFace.Monospaced)
            {
                return DriveMonoExtraBold;
            }

            if (typeFace == FontTypeFace.Proportional)
            {
                if (fontSize >= LargeSize)
                {
                    return WorkSansBlack;
                }
                
                return WorkSansBold;
            }

            return null;
        }
    }
}
