/*
 * Loads the five signal strength icons once in the static constructor and maps a signal strength
 * value to one of them.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Device.PlatformSpecific;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class Utils
    {
        private const string SignalStrengthIconPathFormat = "Images/Icons/signal-{0}";
        private static readonly Sprite[] SignalStrengthSprites;

        static Utils()
        {
            SignalStrengthSprites = new Sprite[5];
            for (int i = 0; i <= 4; i++)
            {
                SignalStrengthSprites[i] = Resources.Load<Sprite>(string.Format(SignalStrengthIconPathFormat, i));
            }
        }
        
        public static Sprite GetSignalStrengthSprite(SignalStrength signalStrength)
        {
            int spriteIndex = SignalStrength2SpriteIndex(signalStrength.Value);
            return SignalStrengthSprites[spriteIndex];
        }

        private static int SignalStrength2SpriteIndex(int value)
        {
            // Ceiling of value/25, clamped to 0..4. For example, 0 gives 0, 1 to 25 give 1, 26
            // gives 2, and 76 and above give 4; negative values truncate toward zero and clamp to
            // 0.
            return PeldaRia.Maths.VTMath.Clamp((value + 25 - 1) / 25, 0, 4);
        }
    }
}
