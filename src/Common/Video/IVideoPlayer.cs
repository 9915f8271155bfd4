/*
 * Controls video playback: opening a URL, frame seeking, pause and resume, playback speed and the
 * renderer that shows the video.
 */
using UnityEngine;

namespace PeldaRia.Video
{
    public interface IVideoPlayer
    {
        bool Initialized { get; }
        float CurrentFrame { get; }
        float FrameRate { get; }
        bool HasOpticalFlow { get; }
        float PlaybackSpeed { get; }
        /// <summary>
        /// Returns a bool, so a caller can learn whether the new playback speed was applied.
        /// </summary>
        bool SetPlaybackSpeed(float playbackSpeed);
        bool IsPaused { get; }
        Renderer VideoRenderer { get; }

        void OpenVideo(string videoUrl);
        /// <summary>
        /// Calls through this interface use the default force = false declared here, whatever
        /// default an implementation declares itself.
        /// </summary>
        bool Seek(long frame, bool force = false);
        void Resume();
        void Pause();
        void StopVideo();
    }
}
