/*
 * Tests VideoPointsSync, which maps video frames at 30 fps to route distance through a list of
 * video points. The points are passed out of order, and every expectation assumes they are used in
 * distance and time order. Values between points are interpolated linearly, and past either end
 * the end values are held.
 */
using System;
using PeldaRia.Video;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>The route video's frames tied to the route's distance by its video points.</summary>
    public class VideoPointsSyncTests
    {
        private const float Fps = 30;

        // 100 m in the first 10 s of video, then 200 m in the next 10 s.
        private static VideoPointsSync Sync() => new VideoPointsSync(new[]
        {
            new VideoPoint { Distance = 100, Time = 10 },
            new VideoPoint { Distance = 0, Time = 0 },
            new VideoPoint { Distance = 300, Time = 20 },
        }, Fps);

        [Fact]
        public void FramesAndDistances_AreInterpolatedBetweenPoints_AndHoldTheEnds()
        {
            var sync = Sync();

            // Traced: 50 m is 5 s, which is 150 frames. Frame 450 is 15 s, halfway through the
            // second segment, so 200 m.
            Assert.Equal(5 * Fps, sync.GetVideoFrameAtDistance(50), 3);
            Assert.Equal(200, sync.GetDistanceForVideoFrame(15 * Fps), 3);
            Assert.Equal(0, sync.GetVideoFrameAtDistance(-10), 3);
            // Past the end, the last point holds: frame 600 (20 s), and 300 m for any later frame.
            Assert.Equal(20 * Fps, sync.GetVideoFrameAtDistance(1000), 3);
            Assert.Equal(300, sync.GetDistanceForVideoFrame(1000 * Fps), 3);
            Assert.Equal(20 * Fps, sync.LastVideoFrame, 3);
        }

        [Fact]
        public void Speeds_AreTheVideosMetersPerSecond()
        {
            var sync = Sync();

            // The first segment runs at 100 m / 10 s = 10 m/s and the second at 20 m/s, and the
            // last speed holds beyond the end. The average over frames 0–600 is 300 m / 20 s = 15.
            // A zero-length range at 15 s gives that point's speed, 20.
            Assert.Equal(10, sync.GetVideoSpeedAtDistance(50), 3);
            Assert.Equal(20, sync.GetVideoSpeedAtDistance(200), 3);
            Assert.Equal(20, sync.GetVideoSpeedAtDistance(1000), 3);
            Assert.Equal(15, sync.AverageVideoSpeed(0, 20 * Fps), 3);
            Assert.Equal(20, sync.AverageVideoSpeed(15 * Fps, 15 * Fps), 3);
        }

        [Fact]
        public void NoVideoPoint_IsRefused()
        {
            // An empty point list is refused in the constructor with ArgumentException.
            Assert.Throws<ArgumentException>(() => new VideoPointsSync(new VideoPoint[0], Fps));
        }
    }
}
