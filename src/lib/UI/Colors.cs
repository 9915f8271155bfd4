/*
 * Shared UI colour palette. Every property builds a new Color struct on each call. A numeric
 * suffix means an alpha percentage: Black90 copies Black and sets alpha to 0.9. The static arrays
 * are filled once, from property values read when the class is first used.
 */
using UnityEngine;

namespace Sydenor.UI
{
    public static class Colors
    {

        public static Color Clear => Color.clear;
        public static Color Black => new Color(0.04f, 0.05f, 0.07f);
        /// <summary>
        /// Color is a struct, so setting alpha on r changes only this local copy, never Black
        /// itself.
        /// </summary>
        public static Color Black90 { get { var r = Black; r.a = 0.9f; return r; } }
        public static Color Black50 { get { var r = Black; r.a = 0.5f; return r; } }

        public static Color Black80 { get { var r = Black; r.a = 0.8f; return r; } }
        public static Color Black70 { get { var r = Black; r.a = 0.7f; return r; } }
        public static Color Black25 { get { var r = Black; r.a = 0.25f; return r; } }
        public static Color White => new Color(1.0f, 1.0f, 1.0f);
        public static Color White50 { get { var r = White; r.a = 0.5f; return r; } }
        public static Color White25 { get { var r = White; r.a = 0.25f; return r; } }
        public static Color White20 { get { var r = White; r.a = 0.2f; return r; } }
        public static Color White15 { get { var r = White; r.a = 0.15f; return r; } }
        public static Color White10 { get { var r = White; r.a = 0.1f; return r; } }
        public static Color White5 { get { var r = White; r.a = 0.05f; return r; } }

        public static Color Gray => new Color(0.6f, 0.6f, 0.6f);
        /// <summary>
        /// Alpha is set to 0.33, not a rounded third.
        /// </summary>
        public static Color Gray33 { get { var r = Gray; r.a = 0.33f; return r; } }
        public static Color LightGray => new Color(0.8f, 0.8f, 0.8f);
        public static Color DarkGray => new Color(0.23f, 0.24f, 0.25f);
        public static Color DarkGray33 { get { var r = DarkGray; r.a = 0.33f; return r; } }

        public static Color Orange => new Color(0.89f, 0.36f, 0.18f);
        public static Color DarkOrange => new Color(0.65f, 0.21f, 0.08f);
        public static Color Green => new Color(0.36f, 0.78f, 0.17f);
        public static Color Blue => new Color(0.21f, 0.66f, 0.86f);
        /// <summary>
        /// Same RGB as Blue, with alpha given directly in the constructor instead of copied and
        /// changed.
        /// </summary>
        public static Color BlueAlpha50 => new Color(0.21f, 0.66f, 0.86f, 0.5f);
        /// <summary>
        /// Not an alpha variant. It is a darker RGB, and the three-argument constructor leaves
        /// alpha at 1.
        /// </summary>
        public static Color Blue25 => new Color(0.16f, 0.52f, 0.67f);
        public static Color Yellow => new Color(0.98f, 0.81f, 0.02f);
        public static Color Purple => new Color(0.549f, 0.18f, 0.894f);
        public static Color Brown => new Color(0.5686f, 0.4745f, 0.18f);
        public static Color DarkGreen => new Color(0.2f, 0.5647f, 0.48f);
        public static Color Red => new Color(0.9294f, 0.1372549f, 0.1372549f);
        public static Color DarkPurple => new Color(0.2196f, 0.145f, 0.372549f);
        public static Color Pink => new Color(0.89f, 0.18f, 0.38f);

        public static Color Facebook => new Color(0.25f, 0.35f, 0.58f);
        public static Color Twitter => new Color(0.41f, 0.67f, 0.91f);


        /// <summary>
        /// Holds eleven copies taken when the class is first used. readonly only stops the field
        /// from being reassigned; entries can still be replaced.
        /// </summary>
        public static readonly Color[] RiderColors = { Green, Orange, Yellow, DarkOrange, Gray, Pink, Purple, DarkPurple, DarkGreen, Brown, Red };

        /// <summary>
        /// Five skin tones, running from dark to light as each component rises.
        /// </summary>
        public static readonly Color[] SkinColors = { new Color(0.55f, 0.33f, 0.14f), new Color(0.77f, 0.53f, 0.26f), new Color(0.88f, 0.67f, 0.41f), new Color(0.95f, 0.76f, 0.49f), new Color(1.0f, 0.86f, 0.67f) };
        
        /// <summary>
        /// Seven colours whose components shift from blue through green and yellow to red.
        /// </summary>
        public static readonly Color[] ZoneColors =
        {
            new Color(0.45f, 0.45f, 0.9f),
            new Color(0.45f, 0.75f, 0.90f),
            new Color(0.45f, 0.9f, 0.75f),
            new Color(0.45f, 0.9f, 0.45f),
            new Color(0.75f, 0.9f, 0.45f),
            new Color(0.9f, 0.75f, 0.45f),
            new Color(0.9f, 0.45f, 0.45f),
        };
    }
}
