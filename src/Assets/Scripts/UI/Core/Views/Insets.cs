/*
 * Holds the four edge insets of a rect. leftRight and topBottom give the total horizontal and
 * vertical inset, so left 10 and right 5 give 15.
 */
namespace PeldaRia.UI
{
    public struct Insets
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public static readonly Insets zero = new Insets(0f, 0f, 0f, 0f);

        public Insets(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public float leftRight => left + right;

        public float topBottom => top + bottom;
    }
}
