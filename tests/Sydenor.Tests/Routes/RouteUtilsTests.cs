/*
 * Tests the static RouteUtils helpers on small hand-built inputs. It covers choosing a video for a
 * requested quality, and interpolating altitude and slope along a three-point geometry. The
 * expected values can be traced by hand from those inputs.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Xunit;

namespace Sydenor.Tests.Routes
{
    /// <summary>The video quality chosen for a route, and the altitude chart's altitudes and slopes.</summary>
    public class RouteUtilsTests
    {
        /// <summary>
        /// Only Quality and IsOFlow affect the choice; Url and Size just fill in the record.
        /// </summary>
        private static RouteVideoData Video(int quality, bool oflow = false) =>
            new RouteVideoData { Quality = quality, IsOFlow = oflow, Url = $"http://cdn/{quality}.mp4", Size = 1 };

        [Fact]
        public void VideoForQuality_IsTheBestNotAboveIt_ElseTheLowest_OpticalFlowFirst()
        {
            var videos = new List<RouteVideoData> { Video(480), Video(1080), Video(720) };

            // 900 → 720, the best not above the request. 2160 → 1080. 360 → no video fits, so the
            // lowest, 480.
            Assert.Equal(720, RouteUtils.GetVideoForQuality(videos, 900).Quality);
            Assert.Equal(1080, RouteUtils.GetVideoForQuality(videos, 2160).Quality);
            Assert.Equal(480, RouteUtils.GetVideoForQuality(videos, 360).Quality);
            videos.Add(Video(480, oflow: true));
            // Once an optical-flow video exists, it is chosen even though it is 480 and 1080 was
            // asked for.
            Assert.True(RouteUtils.GetVideoForQuality(videos, 1080).IsOFlow);
            // The cast selects the IEnumerable overload; a null list gives null.
            Assert.Null(RouteUtils.GetVideoForQuality((IEnumerable<RouteVideoData>)null, 720));
        }

        [Fact]
        public void AltitudeAndSlope_AreInterpolatedAlongTheGeometry()
        {
            var geometry = new List<RouteGeometryPointData>
            {
                new RouteGeometryPointData { Distance = 0, Altitude = 100 },
                new RouteGeometryPointData { Distance = 100, Altitude = 110 },
                new RouteGeometryPointData { Distance = 300, Altitude = 90 },
            };

            // Traced: distance 50 lies halfway between 100 m altitude and 110 m, giving 105.
            // Distance 200 lies halfway from 110 to 90, giving 100. Distance 400 is past the end
            // and holds 90. Slopes: +10 over 100 m is 0.1, and −20 over 200 m is −0.1. Past the
            // end the slope is 0.
            Assert.Equal(105, RouteUtils.GetAltitude(geometry, 50), 6);
            Assert.Equal(100, RouteUtils.GetAltitude(geometry, 200), 6);
            Assert.Equal(90, RouteUtils.GetAltitude(geometry, 400), 6);
            Assert.Equal(0.1, RouteUtils.GetSlope(geometry, 50), 6);
            Assert.Equal(-0.1, RouteUtils.GetSlope(geometry, 150), 6);
            Assert.Equal(0, RouteUtils.GetSlope(geometry, 400));
            Assert.Equal(90, RouteUtils.MinAltitude(geometry));
            Assert.Equal(110, RouteUtils.MaxAltitude(geometry));
        }
    }
}
