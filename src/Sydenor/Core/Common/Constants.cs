/*
 * Holds a font face choice and the corner radius sizes used in the UI.
 */
namespace Sydenor.UI
{
    public enum FontTypeFace
    {
        Proportional,
        Monospaced
    }

    public static class Sizes
    {
        /// <summary>
        /// The normal corner radius is 16 and the small one is 12.
        /// </summary>
        public const float CornerRadius = 16f;
        public const float CornerRadiusSmall = 12f;
    }
}
