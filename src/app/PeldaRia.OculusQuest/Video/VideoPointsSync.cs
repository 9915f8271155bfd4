using System;
using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Video
{
    /// <summary>
    /// Ties a route's video to its distance through the route's video points (distance in m, video time in s),
    /// interpolating linearly between them; before the first point and after the last the ends hold.
    /// Frames are video times times the frame rate.
    /// </summary>
    public class VideoPointsSync : IVideoSync
    {
        private readonly VideoPoint[] points;
        private readonly float frameRate;

        public VideoPointsSync(IEnumerable<VideoPoint> videoPoints, float frameRate)
        {
            if (frameRate <= 0)
                throw new ArgumentOutOfRangeException(nameof(frameRate));
            points = videoPoints.OrderBy(p => p.Time).ToArray();
            if (points.Length == 0)
                throw new ArgumentException("No video point.", nameof(videoPoints));
            this.frameRate = frameRate;
        }

        public float LastVideoFrame => points[points.Length - 1].Time * frameRate;

        public float GetVideoFrameAtDistance(float distance) =>
            Interpolate(distance, p => p.Distance, p => p.Time) * frameRate;

        public float GetDistanceForVideoFrame(float frame) =>
            Interpolate(frame / frameRate, p => p.Time, p => p.Distance);

        /// <summary>The video's speed (m/s of the route per second of video) in the stretch holding the distance.</summary>
        public float GetVideoSpeedAtDistance(float distance)
        {
            if (points.Length < 2)
                return 0;
            int i = 1;
            while (i < points.Length - 1 && points[i].Distance < distance)
                i++;
            return Speed(points[i - 1], points[i]);
        }

        /// <summary>The video's average speed between two frames; the speed at the frame when they are equal.</summary>
        public float AverageVideoSpeed(float startFrame, float endFrame)
        {
            if (startFrame == endFrame)
                return GetVideoSpeedAtDistance(GetDistanceForVideoFrame(startFrame));
            float time = (endFrame - startFrame) / frameRate;
            return (GetDistanceForVideoFrame(endFrame) - GetDistanceForVideoFrame(startFrame)) / time;
        }

        private static float Speed(VideoPoint a, VideoPoint b) =>
            b.Time > a.Time ? (b.Distance - a.Distance) / (b.Time - a.Time) : 0;

        /// <summary>The "to" value where the "from" value is x (from increases along the points).</summary>
        private float Interpolate(float x, Func<VideoPoint, float> from, Func<VideoPoint, float> to)
        {
            if (x <= from(points[0]))
                return to(points[0]);
            for (int i = 1; i < points.Length; i++)
            {
                float x1 = from(points[i]);
                if (x <= x1)
                {
                    float x0 = from(points[i - 1]);
                    float y0 = to(points[i - 1]);
                    return x1 == x0 ? y0 : y0 + (to(points[i]) - y0) * (x - x0) / (x1 - x0);
                }
            }
            return to(points[points.Length - 1]);
        }
    }
}
