/*
 * Keeps a video's position in step with a rider's distance by steering the player's speed and, for
 * large gaps, seeking. UpdatePlayer acts only when all four sources are set and AllowUpdate is
 * true. It then uses VideoSyncSource to map two positions onto one distance scale: the camera
 * distance (rider distance minus the follow distance) and the player's current frame less
 * VideoFrameOffset. A gap over 200 triggers a seek. Otherwise, at most every 0.2 s, it predicts
 * one second ahead and sets a new clamped speed when the current one would widen the gap.
 */
using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.Video
{
    public class VideoPlayerControl
    {
        /// <summary>
        /// Minimum seconds between speed changes, the top playback speed, and the largest distance
        /// gap handled by speed instead of seeking.
        /// </summary>
        private const float MinVideoPlaybackSpeedChangeInterval = 0.2f;
        private const float MaxPlaybackSpeed = 1.5f;
        private const float MaxCameraDistanceError = 200f;

        /// <summary>
        /// When false, UpdatePlayer leaves the video alone.
        /// </summary>
        public bool AllowUpdate { get; set; } = true;

        static NLogger log = SydenorLogger.GetLogger();
        protected DateTime lastPlaybackSpeedChange = DateTime.MinValue;

        public IDistanceSource RiderDistance { get; set; }
        public IVideoPlayer VideoPlayer { get; set; }
        public ISpeedSource RiderSpeed { get; set; }
        public IVideoSync VideoSyncSource { get; set; }
        /// <summary>
        /// Subtracted from the player's frame before frames are mapped to distances.
        /// </summary>
        public int VideoFrameOffset { get; set; }
        public float CameraFollowDistance { get; set; }

        public void UpdatePlayer()
        {
            if (VideoPlayer == null || VideoSyncSource == null || RiderDistance == null || RiderSpeed == null)
            {
                return;
            }
            if (AllowUpdate)
            {
                UpdateVideoPlaybackSpeed();
            }
        }

        void SkipVideoToDistance(float distance)
        {
            float frame = VideoSyncSource.GetVideoFrameAtDistance(distance);
            SkipVideoToFrame((long)frame);
        }

        void SkipVideoToFrame(long frame)
        {
            VideoPlayer.Seek(frame);
        }

        /// <summary>
        /// Camera distance minus video distance from the latest update; positive means the video is
        /// behind.
        /// </summary>
        public float CameraDistanceError { get; private set; }

        /// <summary>
        /// try to predict speed necessary for video to play according to new route distance / speed 
        /// </summary>
        private void UpdateVideoPlaybackSpeed()
        {
            float currentVideoFrame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.Distance);
            // The camera trails the rider by CameraFollowDistance, floored at 0 near the start.
            float cameraDistance = Math.Max(0f, RiderDistance.Distance - CameraFollowDistance);
            float currentVideoDistance = VideoSyncSource.GetDistanceForVideoFrame(VideoPlayer.CurrentFrame - VideoFrameOffset);
            CameraDistanceError = cameraDistance-currentVideoDistance;

            // Gaps over 200 are closed by seeking to the camera distance rather than by changing
            // speed.
            if (Math.Abs(CameraDistanceError) > MaxCameraDistanceError)
            {
                SkipVideoToDistance(cameraDistance);
                return;
            }

            double timeFromLastChange = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange).TotalSeconds;
            // A negative interval, from the clock moving backwards, does not block a change.
            if (timeFromLastChange >= 0 && timeFromLastChange < MinVideoPlaybackSpeedChangeInterval)
            {
                return;
            }

            float predictionInterval = 1f;
            float distanceForPredictionInterval = predictionInterval * RiderSpeed.Speed;
            float cameraDistanceAfterInterval = cameraDistance + distanceForPredictionInterval;
            // Holds a frame number, not a distance: frame 1000, offset 0 and speed 0.5 at 30 fps
            // give 1015.
            float videoDistanceAfterPredictionInterval = (VideoPlayer.CurrentFrame - VideoFrameOffset + ((predictionInterval * VideoPlayer.PlaybackSpeed) * VideoPlayer.FrameRate));
            float videoDistanceAfterIntervalWithCurrentVideoPlaybackSpeed = VideoSyncSource.GetDistanceForVideoFrame(videoDistanceAfterPredictionInterval);

            // Speed changes only when the current speed would leave a larger gap one second from
            // now than there is now.
            if (Math.Abs(cameraDistanceAfterInterval - videoDistanceAfterIntervalWithCurrentVideoPlaybackSpeed) > Math.Abs(CameraDistanceError))
            {
                float frameOfVideoAfterInterval = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.Distance + distanceForPredictionInterval);

                float averageVideoSpeedForPrediction = VideoSyncSource.AverageVideoSpeed(currentVideoFrame, frameOfVideoAfterInterval);
                // Rider speed divided by the average video speed over the coming second, so 8 over
                // 10 gives 0.8; a zero average gives 0.
                float desiredVideoPlaybackSpeed = averageVideoSpeedForPrediction != 0 ? (RiderSpeed.Speed / averageVideoSpeedForPrediction) : 0;
                // Half the frame lag, added per second: 15 frames behind at 30 fps adds 7.5 / 30 =
                // 0.25, so 0.8 becomes 1.05, inside the 0..1.5 clamp.
                float correction = (VideoSyncSource.GetVideoFrameAtDistance(cameraDistance) - (VideoPlayer.CurrentFrame - VideoFrameOffset)) / 2;
                desiredVideoPlaybackSpeed += correction / VideoPlayer.FrameRate;
                desiredVideoPlaybackSpeed = Mathf.Clamp(desiredVideoPlaybackSpeed, 0, MaxPlaybackSpeed);

                // The timestamp moves only when the player accepts the new speed.
                if (desiredVideoPlaybackSpeed != VideoPlayer.PlaybackSpeed && VideoPlayer.SetPlaybackSpeed(desiredVideoPlaybackSpeed))
                {
                    lastPlaybackSpeedChange = DateTime.UtcNow;
                }
            }
        }
    }

}
