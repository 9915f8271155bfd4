/*
 * Tests RouteVideoManager downloads against the StandIn server, which is started with videoRate 2
 * << 20 (2,097,152 bytes a second) so that a download can be caught mid-way. Each test finds the
 * video record through a RouteManager search, calls Init on a fresh manager, starts a download,
 * and polls its status and progress. WaitWhileAsync is the shared wait: it spins while the status
 * is in a given set of in-between states and returns the first status outside it. Finished
 * downloads are checked by comparing the file length on disk with the video's Size.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Xunit;

namespace Sydenor.Tests.Routes.Managers
{
    /// <summary>Route video download with progress, pause and resume, cancel, delete and quality, through the
    /// RouteVideoManager and the API stand-in's CDN (sending 2 MB a second).</summary>
    [Collection("IoC")]
    public class RouteVideoManagerTests
    {
        /// <summary>
        /// An empty filter lists every route. Single throws if the route or quality is missing or
        /// duplicated, which fails the test before any download starts.
        /// </summary>
        private static async Task<RouteVideoData> VideoAsync(int routeId, int quality)
        {
            var routes = await new RouteManager(LoggedIn.UserId).SearchRoutes(new RouteSearchFilter());
            return routes.Single(r => r.Id == routeId).Videos.Single(v => v.Quality == quality);
        }

        private static async Task<RouteVideoDownloadStatus> WaitWhileAsync(RouteVideoManager manager, int routeId, params RouteVideoDownloadStatus[] statuses)
        {
            // The same 10 s limit as LoggedIn.WaitForAsync (1000 × 10 ms). On timeout it returns
            // the still-transitional status, so the caller's assertion fails and shows that
            // status.
            for (int i = 0; i < 1000 && statuses.Contains(manager.GetVideoDownloadStatus(routeId)); i++)
                await Task.Delay(10);
            return manager.GetVideoDownloadStatus(routeId);
        }

        [Fact]
        public async Task Download_ShowsProgress_ThenKeepsTheVideoOfTheChosenQuality_UntilDeleted()
        {
            using var context = await LoggedIn.StartAsync(videoRate: 2 << 20);
            var video = await VideoAsync(2, 720);
            using var manager = new RouteVideoManager();
            manager.Init();

            Assert.True(manager.StartVideoDownloadAsync(2, video, "Lake Constance Shore"));
            // A second start for a route whose download is already running is refused with false.
            Assert.False(manager.StartVideoDownloadAsync(2, video, "Lake Constance Shore"));
            // Polls until the first bytes arrive; this loop has no time limit of its own.
            while (manager.GetVideoDownloadProgress(2).DownloadedBytes == 0)
                await Task.Delay(10);
            var progress = manager.GetVideoDownloadProgress(2);
            Assert.Equal(RouteVideoDownloadStatus.Running, manager.GetVideoDownloadStatus(2));
            // A byte count strictly between 1 and Size − 1 proves the check happened mid-download,
            // which the rate limit makes possible.
            Assert.InRange(progress.DownloadedBytes, 1, video.Size - 1);
            Assert.Equal(video.Size, progress.TotalBytes);

            Assert.Equal(RouteVideoDownloadStatus.Done, await WaitWhileAsync(manager, 2, RouteVideoDownloadStatus.Running));
            Assert.Equal(video.Size, new FileInfo(manager.GetVideoFilePath(2)).Length);
            Assert.Equal(720, manager.GetVideoInfo(2).Quality);

            Assert.True(manager.DeleteVideo(2));
            Assert.False(manager.ContainsVideoFile(2));
            Assert.DoesNotContain(manager.GetVideoInfos(), info => info.RouteId == 2);
        }

        [Fact]
        public async Task PausedDownload_Resumes_AndCancelledDownloadLeavesNoFile()
        {
            using var context = await LoggedIn.StartAsync(videoRate: 2 << 20);
            var video = await VideoAsync(1, 1080);
            using var manager = new RouteVideoManager();
            manager.Init();

            manager.StartVideoDownloadAsync(1, video, "Stelvio");
            while (manager.GetVideoDownloadProgress(1).DownloadedBytes == 0)
                await Task.Delay(10);
            manager.PauseVideoDownload(1);
            // Running is included with Pausing because the pause request may not have taken effect
            // by the first check.
            Assert.Equal(RouteVideoDownloadStatus.Paused, await WaitWhileAsync(manager, 1, RouteVideoDownloadStatus.Running, RouteVideoDownloadStatus.Pausing));
            Assert.InRange(manager.GetVideoDownloadProgress(1).DownloadedBytes, 1, video.Size - 1);

            Assert.True(manager.ResumeVideoDownloadAsync(1));
            Assert.Equal(RouteVideoDownloadStatus.Done, await WaitWhileAsync(manager, 1, RouteVideoDownloadStatus.Running));
            Assert.Equal(video.Size, new FileInfo(manager.GetVideoFilePath(1)).Length);

            var other = await VideoAsync(3, 720);
            manager.StartVideoDownloadAsync(3, other, "Prague");
            // Cancelled right after starting; the manager must leave no file and reset the
            // progress to 0 bytes.
            manager.CancelVideoDownload(3);
            Assert.Equal(RouteVideoDownloadStatus.Cancelled, await WaitWhileAsync(manager, 3, RouteVideoDownloadStatus.Running, RouteVideoDownloadStatus.Cancelling));
            Assert.False(manager.ContainsVideoFile(3));
            Assert.Equal(0, manager.GetVideoDownloadProgress(3).DownloadedBytes);
        }
    }
}
