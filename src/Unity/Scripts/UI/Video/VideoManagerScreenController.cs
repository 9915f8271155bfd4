/*
 * Connects the video manager screen to RouteVideoManager. It loads the video list into the screen,
 * turns row actions into manager calls, and reports each resulting status back to the affected
 * row. While enabled, it polls progress every 0.2 seconds for running downloads. It also reacts to
 * the manager's completion event: cancelled downloads are deleted, and any other outcome is shown
 * with its final status. Start performs the first load and subscribes to the event, and OnDestroy
 * unsubscribes.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Messages;
using PeldaRia.UI;
using FlashMessage = PeldaRia.UI.FlashMessage;

namespace Sydenor.UI.Video
{
    public class VideoManagerScreenController : BaseScreenController
    {
        private VideoManagerScreenBase screen;

        private RouteVideoManager videoManager;

        protected override void Awake()
        {
            base.Awake();

            // Both references are resolved in Awake, before Start performs the first load.
            videoManager = IoC.Get<RouteVideoManager>();
            screen = GetComponent<VideoManagerScreenBase>();
        }

        protected override void Start()
        {
            base.Start();

            videoManager.DownloadCompleted += RouteVideoManager_DownloadCompleted;

            ReloadScreen();
        }

        private void OnEnable()
        {
            // Polls by method name, so renaming UpdateDownloadProgress also requires changing this
            // string and the one in OnDisable.
            InvokeRepeating("UpdateDownloadProgress", 0.0f, 0.2f);
        }

        private void OnDisable()
        {
            CancelInvoke("UpdateDownloadProgress");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            videoManager.DownloadCompleted -= RouteVideoManager_DownloadCompleted;
        }

        private void RouteVideoManager_DownloadCompleted(int routeId)
        {
            var status = GetDownloadStatus(routeId);

            // A cancelled download that reports completion has its files deleted, and the list is
            // then reloaded instead of the row being updated.
            if (status == RouteVideoDownloadStatus.Cancelled)
            {
                DeleteVideo(routeId);
                return;
            }

            screen.UpdateDownloadStatus(routeId, status);

            var progress = GetDownloadProgress(routeId);
            screen.UpdateDownloadProgress(routeId, (float)progress.Value);
        }

        /// <summary>
        /// Returns false without starting anything when the route has no video info or there is not
        /// enough free space. In the space case an error message is shown. The download data is
        /// copied from videoInfo before DeleteVideo is called for the route, and a fresh download
        /// is then started from that copy.
        /// </summary>
        public bool RestartVideoDownloadAsync(int routeId)
        {
            var videoInfo = videoManager.GetVideoInfo(routeId);

            if (videoInfo == null)
            {
                return false;
            }

            if (!CheckFreeSpaceForVideoDownload(videoInfo.Size))
            {
                return false;
            }

            RouteVideoData data = new RouteVideoData()
            {
                Url = videoInfo.Url,
                Size = videoInfo.Size,
                Quality = videoInfo.Quality,
                IsOFlow = videoInfo.OpticalFlow
            };

            videoManager.DeleteVideo(routeId);

            var res = videoManager.StartVideoDownloadAsync(routeId, data, videoInfo.Name);
            var status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
            return res;
        }

        /// <summary>
        /// When the route has no video info, the free-space check is skipped and the resume is
        /// still attempted. The manager's result is returned, which lets the Failed case fall back
        /// to a restart.
        /// </summary>
        public bool ResumeVideoDownloadAsync(int routeId)
        {
            var videoInfo = videoManager.GetVideoInfo(routeId);

            if (videoInfo != null)
            {
                if (!CheckFreeSpaceForVideoDownload(videoInfo.Size))
                {
                    return false;
                }
            }

            var res = videoManager.ResumeVideoDownloadAsync(routeId);
            var status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
            return res;
        }

        public void PauseVideoDownload(int routeId)
        {
            videoManager.PauseVideoDownload(routeId);
            var status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
        }

        public void CancelVideoDownload(int routeId)
        {
            videoManager.CancelVideoDownload(routeId);
            var status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
        }

        /// <summary>
        /// The whole list is reloaded only after a successful delete. The row then disappears if
        /// the manager no longer lists that video.
        /// </summary>
        public bool DeleteVideo(int routeId)
        {
            var result = videoManager.DeleteVideo(routeId);

            if (result)
            {
                ReloadScreen();
            }

            return result;
        }

        public RouteVideoDownloadStatus GetDownloadStatus(int routeId)
        {
            return videoManager.GetVideoDownloadStatus(routeId);
        }

        public RouteVideoDownloadProgress GetDownloadProgress(int routeId)
        {
            return videoManager.GetVideoDownloadProgress(routeId);
        }

        public void SelectRoute(int routeId)
        {
            messenger.PublishOnUIThread(new RouteSelectedMessage(routeId));
            ScreensController.PopToFirst();
        }

        /// <summary>
        /// The manager's video infos are copied into a new list, so the screen's Data is separate
        /// from the collection the manager returned.
        /// </summary>
        private void ReloadScreen()
        {
            var videoInfos = videoManager.GetVideoInfos();

            screen.Data = new List<RouteVideoInfo>(videoInfos);
            screen.ReloadList();
        }

        /// <summary>
        /// Only Running rows are refreshed here. Other rows get their progress from status changes
        /// or from GetItem.
        /// </summary>
        private void UpdateDownloadProgress()
        {
            foreach (var videoInfo in screen.Data)
            {
                var status = GetDownloadStatus(videoInfo.RouteId);

                if (status != RouteVideoDownloadStatus.Running)
                {
                    continue;
                }

                var progress = GetDownloadProgress(videoInfo.RouteId);
                screen.UpdateDownloadProgress(videoInfo.RouteId, (float)progress.Value);
            }
        }

        private bool CheckFreeSpaceForVideoDownload(long videoSize)
        {
            var freeSpaceSize = videoManager.GetFreeSpaceForVideoDownload();

            // A free-space value of -1 counts as unknown and allows the download. With 500 free
            // and a 700-size video, a 6-second error appears at the bottom and false is returned.
            if (freeSpaceSize > -1L && freeSpaceSize < videoSize)
            {
                FlashMessageFactory.CreateError("Not enought space for video download.", PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6.0f).Show();
                return false;
            }

            return true;
        }

    }
}
