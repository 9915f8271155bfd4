// Stand-in for RenderHeads AVProVideo's MediaPlayer (headless), the part of AVPro that src/ lacks (its enums and
// interfaces are in src/unity-project/SpecialApp/RenderHeads.Media.AVProVideo.cs). Draws nothing: it opens a
// video through the engine stand-in's VideoPlayer (on the same GameObject), which reads the video's size, frame
// rate and length from its header and keeps the clock, so that playing, pausing, the playback rate and seeking
// behave as with a real video. Its texture is a blank one of the video's size.
using System;
using UnityEngine;
using UnityEngine.Video;

namespace RenderHeads.Media.AVProVideo
{
    public partial class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL
        }

        /// <summary>Settings of the Apple platforms' decoders; nothing decodes here.</summary>
        [Serializable]
        public partial class PlatformOptions
        {
            public bool useYpCbCr420Textures = true;
        }

        public bool m_AutoOpen = true;
        public PlatformOptions PlatformOptionsIOS = new PlatformOptions();
        public PlatformOptions PlatformOptionsTVOS = new PlatformOptions();

        BaseMediaPlayer player;

        BaseMediaPlayer Player => player ?? (player = new BaseMediaPlayer(this));

        public BaseMediaPlayer Control => Player;
        public BaseMediaPlayer Info => Player;
        public BaseMediaPlayer TextureProducer => Player;

        /// <summary>Closes the video open and opens another (a file path or a URL); it plays once ready if asked.</summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true) => Player.Open(path, autoPlay);

        public void Play() => Player.Video.Play();
        public void Pause() => Player.Video.Pause();

        /// <summary>Stops playing, keeping the position.</summary>
        public void Stop() => Player.Video.Pause();

        /// <summary>Releases the video: it must be opened again.</summary>
        public void CloseVideo() => Player.Close();
    }

    /// <summary>The player behind a MediaPlayer: its control, its video's information and its texture.</summary>
    public partial class BaseMediaPlayer
    {
        readonly MediaPlayer owner;
        VideoPlayer video;
        bool seeking;
        FilterMode filterMode = FilterMode.Bilinear;
        TextureWrapMode wrapMode = TextureWrapMode.Clamp;

        internal BaseMediaPlayer(MediaPlayer owner)
        {
            this.owner = owner;
        }

        internal VideoPlayer Video
        {
            get
            {
                if (video != null) return video;
                video = owner.gameObject.AddComponent<VideoPlayer>();
                video.playOnAwake = false;
                video.renderMode = VideoRenderMode.APIOnly;
                video.seekCompleted += source => seeking = false;
                video.errorReceived += (source, message) => Debug.LogError("[AVProVideo] " + message);
                return video;
            }
        }

        internal bool Open(string path, bool autoPlay)
        {
            Close();
            if (string.IsNullOrEmpty(path)) return false;
            Video.url = path;
            if (autoPlay) Video.Play();
            else Video.Prepare();
            return true;
        }

        internal void Close()
        {
            Video.Stop();
            seeking = false;
        }

        // Control
        public float GetCurrentTimeMs() => (float)(Video.time * 1000.0);
        public float GetPlaybackRate() => Video.playbackSpeed;
        public void SetPlaybackRate(float rate) => Video.playbackSpeed = rate;
        public bool IsPaused() => !Video.isPlaying;
        public bool IsSeeking() => seeking;

        /// <summary>Goes to the frame at that time; IsSeeking holds until the seek completes.</summary>
        public void Seek(float timeMs)
        {
            if (!Video.isPrepared) return;
            seeking = true;
            Video.frame = (long)Math.Round(timeMs / 1000.0 * Video.frameRate);
        }

        public void SetTextureProperties(FilterMode filterMode, TextureWrapMode wrapMode)
        {
            this.filterMode = filterMode;
            this.wrapMode = wrapMode;
        }

        // Info
        public float GetVideoFrameRate() => (float)Video.frameRate;
        public int GetVideoWidth() => (int)Video.width;
        public int GetVideoHeight() => (int)Video.height;

        // Texture producer
        /// <summary>The video's (blank) texture, or null until the video is ready.</summary>
        public Texture GetTexture()
        {
            Texture texture = Video.texture;
            if (texture != null)
            {
                texture.filterMode = filterMode;
                texture.wrapMode = wrapMode;
            }
            return texture;
        }

        public bool RequiresVerticalFlip() => false;
    }
}
