/*
 * Drives the route video download through real screens on a headless engine loop: Start logs in,
 * puts a fresh RouteVideoManager in front of IoC and builds a 1280×720 root with a
 * ScreensController, then returns the wanted route from the route search. Each test clicks
 * buttons, pumps frames and checks both visible labels and the manager's own state or files. The
 * route detail tests go through the quality screen; the video manager tests push
 * VideoManagerScreenBase and answer its cancel or delete dialogs. Dispose tears down in reverse:
 * the UI first, then the manager, then the login context.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Tests.Routes.Managers;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Video;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Sydenor.Tests.TestEnvironment;

namespace Sydenor.Tests.Dashboard
{
    /// <summary>
    /// The route video's download from the dashboard's route detail (quality chosen, progress, cancel, a failed
    /// download) and the video manager screen (cancel and delete asked in their dialogs), in the engine stand-in
    /// against the API stand-in's CDN.
    /// </summary>
    [Collection("IoC")]
    public sealed class RouteVideoScreensTests : IDisposable
    {
        /// <summary>
        /// Parent of every screen the tests create; Dispose destroys it, which takes all the
        /// screens with it.
        /// </summary>
        private readonly GameObject root = new GameObject("UI");
        private LoggedIn context;
        /// <summary>
        /// The manager that IoC hands out; it is reassigned in the delete test, and the IoC hook
        /// reads the field on each call, so screens made afterwards get the new one.
        /// </summary>
        private RouteVideoManager videoManager;

        /// <summary>
        /// Tests pass 2 &lt;&lt; 20 (2,097,152), 256 &lt;&lt; 10 (262,144) or 0 as videoRate, which
        /// goes straight to LoggedIn.StartAsync.
        /// </summary>
        private RouteInfoData Start(int routeId, int videoRate)
        {
            // The test's thread runs the frames: what the screens send to the UI thread runs in them
            PlayerLoop.BindToCurrentThread();
            // The login runs on the thread pool and the test thread blocks on its result, so the
            // frame-running thread does not have to drive it.
            context = Task.Run(() => LoggedIn.StartAsync(videoRate)).GetAwaiter().GetResult();
            Sydenor.Backend.Http.MediaCache.Init();
            videoManager = new RouteVideoManager();
            videoManager.Init();
            var inner = IoC.GetInstance;
            // Only RouteVideoManager lookups are redirected; every other type still reaches the
            // resolver that was installed before.
            IoC.GetInstance = (type, key) => type == typeof(RouteVideoManager) ? videoManager : inner(type, key);
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            root.AddComponent<ScreensController>();
            var routes = Task.Run(() => new RouteManager(LoggedIn.UserId).SearchRoutes(new RouteSearchFilter())).GetAwaiter().GetResult();
            // Single throws if the search returns no route or more than one with that id.
            return routes.Single(r => r.Id == routeId);
        }

        public void Dispose()
        {
            // The destroy takes effect only when a frame runs, hence the frame before the manager
            // and context are disposed.
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
            videoManager?.Dispose();
            context?.Dispose();
        }

        /// <summary>
        /// Only labels active in the hierarchy count, so a hidden label with the same text does not
        /// make a check pass.
        /// </summary>
        private static bool Shows(Component view, string text) =>
            view.GetComponentsInChildren<UILabel>().Any(l => l.Text == text && l.gameObject.activeInHierarchy);

        private RouteDetailViewDesktop CreateRouteDetail(RouteInfoData route)
        {
            var view = UIRect.Create<RouteDetailViewDesktop>(root.transform);
            // A frame between creating the view and setting its data lets it initialise before
            // SetInfoData.
            PlayerLoop.RunFrame();
            view.Controller.SetInfoData(route, UnitSystem.Metric);
            PlayerLoop.RunFrame();
            return view;
        }

        /// <summary>Clicks the route detail's download button and the first quality of the screen it opens.</summary>
        private void DownloadLowestQuality(RouteDetailViewDesktop view)
        {
            view.DownloadButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            var qualities = root.GetComponentInChildren<VideoQualityScreen>();
            Assert.NotNull(qualities);
            // The first button is taken; the first test's check against the minimum quality shows
            // it is the lowest.
            qualities.GetComponentsInChildren<VideoQualityButtonView>().First().Button.OnClick.Invoke();
        }

        [Fact]
        public void RouteDetail_DownloadsTheChosenQuality_WithProgress_ThenOpensTheVideoManager()
        {
            var route = Start(2, 2 << 20);
            var view = CreateRouteDetail(route);
            Assert.Equal("Download video", view.DownloadButton.Text);

            DownloadLowestQuality(view);
            // The progress is checked in the manager first, then the view is given frames to
            // reflect it.
            RunFramesUntil(() => videoManager.GetVideoDownloadProgress(2).DownloadedBytes > 0, 20);
            RunFramesUntil(() => view.DownloadButton.Text == "Cancel download" && Shows(view, "Downloading…"), 20);
            var bar = view.GetComponentsInChildren<UIProgressBar>().Single();
            Assert.True(bar.gameObject.activeInHierarchy);

            // "Videos" on the button marks a finished download; the file on disk must then match
            // the size the manager recorded.
            RunFramesUntil(() => view.DownloadButton.Text == "Videos", 20);
            Assert.True(Shows(view, "Downloaded"));
            Assert.Equal(route.Videos.Min(v => v.Quality), videoManager.GetVideoInfo(2).Quality);
            Assert.Equal(videoManager.GetVideoInfo(2).Size, new FileInfo(videoManager.GetVideoFilePath(2)).Length);

            // Once the video is downloaded the same button opens the video manager screen.
            view.DownloadButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            Assert.NotNull(root.GetComponentInChildren<VideoManagerScreenBase>());
        }

        [Fact]
        public void RouteDetail_CancelsARunningDownload_ThenStartsItAgain_AndShowsAFailedOne()
        {
            // The smaller rate of 262,144 is passed here; the cancel below expects the download
            // still running when the button reads "Cancel download".
            var route = Start(3, 256 << 10);
            var view = CreateRouteDetail(route);

            DownloadLowestQuality(view);
            RunFramesUntil(() => view.DownloadButton.Text == "Cancel download", 20);
            view.DownloadButton.OnClick.Invoke();
            RunFramesUntil(() => Shows(view, "Cancelled") && view.DownloadButton.Text == "Download video", 20);
            // A cancelled download leaves no file behind.
            Assert.False(videoManager.ContainsVideoFile(3));

            var missing = new RouteVideoData { Quality = 720, Size = 1000, Url = context.Server.Url + "/cdn/videos/3/missing.mp4" };
            // The replaced list holds only this entry, so the lowest quality chosen is this one.
            route.Videos = new System.Collections.Generic.List<RouteVideoData> { missing };
            view.Controller.SetInfoData(route, UnitSystem.Metric);
            DownloadLowestQuality(view);
            RunFramesUntil(() => Shows(view, "Failed"), 20);
            // After a failure the button offers to resume rather than start again.
            Assert.Equal("Resume download", view.DownloadButton.Text);
        }

        private VideoManagerScreenBase PushVideoManager()
        {
            var screen = VideoManagerScreenBase.CreateScreen();
            root.GetComponent<ScreensController>().Push(screen);
            PlayerLoop.RunFrame();
            // Two frames are run after the push so the screen's list is filled before any check.
            PlayerLoop.RunFrame();
            return screen;
        }

        /// <summary>
        /// Only the active list item is taken; Single fails if none or several are shown.
        /// </summary>
        private static VideoListViewItem Item(VideoManagerScreenBase screen) =>
            screen.GetComponentsInChildren<VideoListViewItem>().Single(i => i.gameObject.activeInHierarchy);

        [Fact]
        public void VideoManager_CancelsADownload_OnlyOnceConfirmed()
        {
            var route = Start(1, 256 << 10);
            // The download is started directly on the manager, not through the UI, before the
            // screen is pushed.
            videoManager.StartVideoDownloadAsync(1, route.Videos.First(), route.Name);
            var screen = PushVideoManager();
            RunFramesUntil(() => Shows(screen, "Downloading…"), 20);

            Item(screen).rightButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            var dialog = screen.GetComponentInChildren<CancelVideoDownloadDialog>();
            // The dialog's main button declines: the download must still be running afterwards.
            dialog.MainButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            Assert.Equal(RouteVideoDownloadStatus.Running, videoManager.GetVideoDownloadStatus(1));

            Item(screen).rightButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            // Last picks the newest dialog, since the first one may still be among the children;
            // its right button confirms the cancel.
            screen.GetComponentsInChildren<CancelVideoDownloadDialog>().Last().RightButton.OnClick.Invoke();
            RunFramesUntil(() => Shows(screen, "No videos downloaded"), 20);
            Assert.False(videoManager.ContainsVideoFile(1));
        }

        [Fact]
        public void VideoManager_DeletesAVideoDownloadedBeforeTheStart_OnlyOnceConfirmed()
        {
            // A rate of 0 is passed, and the download is awaited to Done before the manager is
            // replaced.
            var route = Start(2, 0);
            var video = route.Videos.First();
            videoManager.StartVideoDownloadAsync(2, video, route.Name);
            RunFramesUntil(() => videoManager.GetVideoDownloadStatus(2) == RouteVideoDownloadStatus.Done, 20);
            // The new manager is not given the download; it has to find the video in its folder on
            // Init.
            videoManager = new RouteVideoManager(); // as at the next start: the video known from its folder
            videoManager.Init();
            var screen = PushVideoManager();
            Assert.True(Shows(screen, "Downloaded"));
            Assert.True(Shows(screen, route.Name));

            Item(screen).rightButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            screen.GetComponentInChildren<DeleteVideoDialog>().MainButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            // The main button declines the delete, so the file must remain.
            Assert.True(videoManager.ContainsVideoFile(2));

            Item(screen).rightButton.OnClick.Invoke();
            PlayerLoop.RunFrame();
            // As with cancel, the newest dialog's right button confirms, and the list then shows
            // its empty text.
            screen.GetComponentsInChildren<DeleteVideoDialog>().Last().RightButton.OnClick.Invoke();
            RunFramesUntil(() => Shows(screen, "No videos downloaded"), 20);
            Assert.False(videoManager.ContainsVideoFile(2));
        }
    }
}
