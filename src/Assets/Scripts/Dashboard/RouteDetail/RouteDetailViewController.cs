/*
 * Shows a route's summary and detail in the view found on the same object and drives the download
 * of the route's video through the shared video manager. Route data first arrives through
 * SetInfoData. The view then shows a waiting indicator until SetDetailData delivers the full
 * detail or reports a failure. While the object is enabled, a timer pushes the download status and
 * progress into the view. Download actions run through the quality screen and a free-space check
 * before reaching the manager, and they all act on the route last stored in routeInfo.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Dashboard;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewController : ViewController
    {
        /// <summary>
        /// Set by the owner of this view. ChangeRoute invokes it, and nothing happens when it is
        /// unset.
        /// </summary>
        public Action ChangeRouteAction { private get;  set; }
        
        private RouteVideoManager videoManager;
        private RouteDetailViewBase view;
        private RouteInfoData routeInfo;

        protected override void Awake()
        {
            base.Awake();
            
            // Every later call uses both the manager and the view, so they must be resolved here.
            // The view must be a RouteDetailViewBase on the same GameObject.
            videoManager = IoC.Get<RouteVideoManager>();
            view = GetComponent<RouteDetailViewBase>();
        }

        private void OnEnable()
        {            
            // Polls every 0.2 seconds, starting at once, only while the object is enabled.
            // OnDisable cancels it, so a disabled panel stops polling.
            InvokeRepeating(nameof(UpdateVideoDownload), 0f, 0.2f);
        }
        
        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateVideoDownload));
        }
        
        public void SetInfoData(RouteInfoData routeInfo, UnitSystem unitSystem)
        {
            // A null route is ignored. The indicator turned on here is turned off in
            // SetDetailData, so the view waits between the summary and the detail.
            if (routeInfo == null)
                return;
            
            this.routeInfo = routeInfo;
            view.SetWaitingIndicator(true);
            view.UpdateView(routeInfo, unitSystem);
        }

        public void SetDetailData(RouteDetailData routeDetail, UnitSystem unitSystem, bool downloadFailed = false)
        {
            // Null detail without the failure flag changes nothing. A failure with null detail
            // only clears the indicator. Real detail also replaces routeInfo with the detail's own
            // RouteInfo.
            if (routeDetail == null && !downloadFailed)
                return;
            
            view.SetWaitingIndicator(false);

            if (routeDetail == null)
                return;
            
            routeInfo = routeDetail.RouteInfo;
            view.UpdateView(routeDetail, unitSystem);
        }

        // The route the view shows when it is given to the view itself (the online races dashboard does so): the
        // video's download acts on it
        public void SetShownRoute(RouteInfoData routeInfo)
        {
            if (routeInfo != null)
                this.routeInfo = routeInfo;
        }

        public void ChangeRoute()
        {
            ChangeRouteAction?.Invoke();
        }

        public void ShowVideoManager()
        {
            var videoManagerScreen = VideoManagerScreenBase.CreateScreen();
            var controller = GetComponentInParent<ScreensController>();
            controller.Push(videoManagerScreen);
        }

        /// <summary>
        /// Called back from the quality screen. When space is short it stops without downloading.
        /// Otherwise it removes any video already stored for the route, then starts the chosen one
        /// for routeInfo as it stands at that moment.
        /// </summary>
        private void DownloadVideoWithData(RouteVideoData videoData)
        {
            if (videoData == null)
                return;

            if (!CheckFreeSpaceForVideoDownload(videoData.Size))
                return;
            
            DeleteVideo();
            videoManager.StartVideoDownloadAsync(routeInfo.Id, videoData, routeInfo.Name);
        }
        
        /// <summary>
        /// Needs a route that has a video. Pushes the quality screen onto the nearest
        /// ScreensController above this object and wires the choice to DownloadVideoWithData.
        /// </summary>
        public void DownloadVideo()
        {
            if (routeInfo == null)
                return;
            
            if (!routeInfo.HasVideo)
                return;
            
            var qualityScreen = UIRect.Create<VideoQualityScreen>();
            var controller = GetComponentInParent<ScreensController>();
            controller.Push(qualityScreen);
            qualityScreen.VideoQualityChosen = DownloadVideoWithData;
            qualityScreen.SetRouteInfo(routeInfo);
        }
        
        /// <summary>
        /// Space is checked only when the manager already knows the video's size; with no video
        /// info the resume goes ahead unchecked. routeInfo must be set before this call and before
        /// the pause, cancel and delete calls.
        /// </summary>
        public bool ResumeVideoDownload()
        {
            var videoInfo = videoManager.GetVideoInfo(routeInfo.Id);
            if (videoInfo != null)
            {
                if (!CheckFreeSpaceForVideoDownload(videoInfo.Size))
                    return false;
            }
            return videoManager.ResumeVideoDownloadAsync(routeInfo.Id);
        }
        
        public void PauseVideoDownload()
        {
            videoManager.PauseVideoDownload(routeInfo.Id);
        }
        
        public void CancelVideoDownload()
        {
            videoManager.CancelVideoDownload(routeInfo.Id);
        }
        
        public bool DeleteVideo()
        {
            return videoManager.DeleteVideo(routeInfo.Id);
        }

        public RouteVideoDownloadStatus GetVideoDownloadStatus()
        {
            // Both getters return None while no route is set, which lets the polled
            // UpdateVideoDownload run before any data arrives.
            if (routeInfo == null)
                return RouteVideoDownloadStatus.None;
            return videoManager.GetVideoDownloadStatus(routeInfo.Id);
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress()
        {
            if (routeInfo == null)
                return RouteVideoDownloadProgress.None;
            
            return videoManager.GetVideoDownloadProgress(routeInfo.Id);
        }

        private void UpdateVideoDownload()
        {
            view.UpdateDownloadStatus(GetVideoDownloadStatus());
            view.UpdateDownloadProgress((float)GetVideoDownloadProgress().Value);
        }

        private bool CheckFreeSpaceForVideoDownload(long videoSize)
        {
            var freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            // A free-space value of -1 or less counts as unknown and lets the download go ahead.
            // Example: 500 MB free for an 800 MB video shows the error and returns false.
            if (freeSpace > -1)
            {
                if (freeSpace < videoSize)
                {
                    FlashMessageFactory.CreateError("Not enought space for video download.").Show();
                    return false;
                }
            }

            return true;
        }
    }
}
