/*
 * Describes one downloadable route video and lists the quality values the code recognises.
 * AllQualitites returns all four constants in ascending order, while StreamingQualities leaves out
 * QhdQuality.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Info
{
    // Information about route video
    public class RouteVideoData
    {
        // Supported video qualities
        public const int MobileQuality = 540;
        public const int DesktopQuality = 720;
        public const int HdQuality = 1080;
        public const int QhdQuality = 1440;

        public bool IsOFlow;
        public int Quality;
        public string Url;
        public long Size;

        // All video qualities
        public static int[] AllQualitites()
        {
            // Each call allocates a new array, so a caller can change the result without affecting
            // other callers.
            return new int[] { MobileQuality, DesktopQuality, HdQuality, QhdQuality };
        }

        // Video qualities for streaming
        public static int[] StreamingQualities()
        {
            return new int[] { MobileQuality, DesktopQuality, HdQuality };
        }
    }
}
