/*
 * Unity component that plays the route video through its own camera and feeds a VideoPlayerControl
 * with the current rider's speed and distance. Awake builds the player, the control and the
 * camera. Update advances the control each frame, and SetVideoPoints gives it a distance-to-time
 * map. SetVideoUrl and Stop open and close the stream and keep the crash-report URL in step.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using PeldaRia.Video;
using PeldaRia.Logging;

namespace Sydenor.UI.Video
{
    public class RouteVideo : MonoBehaviourWithLog, ISpeedSource, IDistanceSource
    {
        private GameObject videoPlayerGO;

        public VideoPlayerControl VideoPlayerControl { get; private set; }

        public IVideoPlayer VideoPlayer { get; private set; }

        public RouteRider Rider { get; set; }

        public UnityEngine.Camera UnityCamera { get; private set; }

        void Awake()
        {
            videoPlayerGO = new GameObject("VideoPlayer");
            // Layer 9 ties the player to the camera created below, whose culling mask renders only
            // that layer.
            videoPlayerGO.layer = 9;

            VideoPlayer = videoPlayerGO.AddComponent<AVProVideoPlayer>();

            VideoPlayerControl = new VideoPlayerControl();
            VideoPlayerControl.RiderDistance = this;
            VideoPlayerControl.RiderSpeed = this;
            VideoPlayerControl.VideoPlayer = VideoPlayer;

            var cameraGO = new GameObject("VideoCamera");
            cameraGO.transform.parent = transform;
            cameraGO.layer = 9;

            UnityCamera = cameraGO.AddComponent<UnityEngine.Camera>();
            // The camera draws before cameras with a higher depth, and because it clears only
            // depth, it keeps whatever was already drawn.
            UnityCamera.depth = -1f;
            UnityCamera.clearFlags = CameraClearFlags.Depth;
            UnityCamera.cullingMask = 1 << 9;

            videoPlayerGO.transform.parent = cameraGO.transform;
            // Sits one unit in front of the camera, as its child.
            videoPlayerGO.transform.localPosition = Vector3.forward;
        }

        public float Speed
        {
            get
            {
                // Returns 0 when no rider is set.
                return Rider != null ? (float)Rider.Speed : 0;
            }
        }

        public float Distance
        {
            get
            {
                // Negative route distances are clamped to 0.
                return Rider != null ? (float)Math.Max(0, Rider.RouteDistance) : 0;
            }
        }

        public bool Prepared => VideoPlayer.Initialized;

        public VideoSource VideoSource { get; private set; }

        private void Update()
        {
            if (VideoPlayerControl != null)
            {
                VideoPlayerControl.UpdatePlayer();
            }
        }

        public void SetVideoPoints(IList<RouteVideoPointData> videoPoints)
        {
            var pts = videoPoints.Select(x => new VideoPoint { Distance = (float) x.Distance, Time = (float) x.VideoTime }).ToArray();
            VideoPlayerControl.VideoSyncSource = new VideoPointsSync(pts, 29.97f);
        }

        public void SetVideoUrl(string videoUrl, VideoSource videoSource)
        {
            VideoPlayerControl.AllowUpdate = true;

            // Records only the last 30 characters: a 50-character URL uses Substring(20, 30), and
            // a 10-character URL keeps the whole string. A null URL skips Substring and leaves
            // just "...".
            CrashReportHandler.SetUserMetadata("VideoUrl", "..." + videoUrl?.Substring(Math.Max(0, videoUrl.Length - 30), Math.Min(videoUrl.Length, 30)));

            VideoPlayer.OpenVideo(videoUrl);
            VideoPlayer.Resume();

            VideoSource = videoSource;
        }

        public void Stop()
        {
            log.Info("Video stop");
            // Detaches the distance-to-time map before stopping. The metadata is then cleared, so
            // later crash reports carry no URL.
            VideoPlayerControl.VideoSyncSource = null;
            VideoPlayer.StopVideo();
            CrashReportHandler.SetUserMetadata("VideoUrl", null);
        }
    }
}
