/*
 * Holds one Distance and Time pair as settable properties, nothing more.
 */
namespace PeldaRia.Video
{
    public class VideoPoint
    {
        public float Distance { get; set; }
        public float Time { get; set; }

    }
}
