/*
 * Plays a video through an AVPro MediaPlayer and shows it on a child plane whose material can
 * blend two frames. Until the player yields a texture, LateUpdate only retries Initialize, which
 * creates two ARGB32 buffers of the texture's size and reads frame rate, picture size and
 * displacement from the media. After that, while interpolation is on and playback runs below 1x,
 * each new whole frame number is copied into the alternate buffer. The two buffers then go to the
 * shader as previous and current frames, with the fractional frame position as shift; otherwise
 * the live texture fills both slots. The requested pause state is kept in a flag and re-applied
 * every LateUpdate, and StopVideo or OnDisable drops the buffers so initialization repeats.
 */
using System;
using RenderHeads.Media.AVProVideo;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.Video;

namespace PeldaRia.Video
{
    /// <summary>
    /// The MediaPlayer and the display plane are created in Awake, so the public methods need Awake
    /// to have run first.
    /// </summary>
    public class AVProVideoPlayer : MonoBehaviourWithLog, IVideoPlayer
    {
        /// <summary>
        /// Used by CurrentFrame and Seek until VideoPrepareAction reads the real rate from the
        /// opened media.
        /// </summary>
        private const float DefaultFps = 29.97f;

        private MediaPlayer videoPlayer;
        /// <summary>
        /// Sent to the shader as _MaxDisplacement; set from the decoded width in VideoPrepareAction
        /// and left unchanged for widths that match no known case.
        /// </summary>
        private int displacement;
        private bool interpolate;
        private bool useFlow;
        /// <summary>
        /// The two frame buffers, sized like the decoded texture; switchBuffer picks which one gets
        /// the next frame, and both being non-null is what Initialized means.
        /// </summary>
        private RenderTexture previousFrameA;
        private RenderTexture previousFrameB;
        /// <summary>
        /// Whole frame number last copied into a buffer; -1 means blending was off, so the next
        /// blended frame refills both buffers.
        /// </summary>
        private long previousFrame;
        private bool switchBuffer = true;
        /// <summary>
        /// Requested pause state, true from the start; LateUpdate and VideoPrepareAction make the
        /// player match it.
        /// </summary>
        private bool shouldBePaused = true;
        /// <summary>
        /// Time of the last accepted SetPlaybackSpeed; MinValue lets the first change through.
        /// </summary>
        protected DateTime lastPlaybackSpeedChange = DateTime.MinValue;
        /// <summary>
        /// Picture size chosen from the decoded width; compared with TextureResolution to decide
        /// whether the flow keyword is enabled.
        /// </summary>
        private Vector2Int videoResolution = Vector2Int.zero;

        public bool Initialized => previousFrameA != null && previousFrameB != null;

        public float FrameRate { get; private set; } = DefaultFps;

        /// <summary>
        /// Fractional frame position taken from playback time. For example, 2500 ms at 29.97 fps
        /// gives 74.925, which is frame 74 plus 0.925 of the way to 75. Reports 0 until the buffers
        /// exist.
        /// </summary>
        public float CurrentFrame
        {
            get
            {
                if (!Initialized)
                {
                    return 0.0f;
                }

                return (videoPlayer.Control.GetCurrentTimeMs() / 1000.0f) * FrameRate;
            }
        }

        public bool HasOpticalFlow { get; private set; } = false;

        public float PlaybackSpeed => videoPlayer.Control.GetPlaybackRate();

        public Renderer VideoRenderer { get; private set; }

        /// <summary>
        /// Size of the texture the player produces, captured in Initialize.
        /// </summary>
        private Vector2Int TextureResolution { get; set; }


        private void Awake()
        {
            // Auto-open is off, so nothing loads until OpenVideo.
            videoPlayer = gameObject.AddComponent<MediaPlayer>();
            videoPlayer.m_AutoOpen = false;
            videoPlayer.PlatformOptionsIOS.useYpCbCr420Textures = false;
            videoPlayer.PlatformOptionsTVOS.useYpCbCr420Textures = false;

            GameObject videoMesh = GameObject.CreatePrimitive(PrimitiveType.Plane);
            videoMesh.name = "VideoMesh";
            videoMesh.layer = 9;
            // The plane only displays the video, so its collider is removed.
            Destroy(videoMesh.GetComponent<MeshCollider>());

            VideoRenderer = videoMesh.GetComponent<MeshRenderer>();

            videoMesh.transform.parent = transform;
            // This material instance belongs to this component and is destroyed in OnDestroy.
            VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
        }

        #region shader
        /// <summary>
        /// Property IDs are looked up once and reused for every material call.
        /// </summary>
        private struct ShaderID {
            public static int previousFrame = Shader.PropertyToID("_PreviousFrame");
            public static int currentFrame = Shader.PropertyToID("_CurrentFrame");
            public static int displacement = Shader.PropertyToID("_MaxDisplacement");
            public static int shift = Shader.PropertyToID("_Shift");
            public static int flip = Shader.PropertyToID("_Flip");
            public static int videoResolution = Shader.PropertyToID("_VideoResolution");
            public static int textureResolution = Shader.PropertyToID("_TextureResolution");
            public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
        }

        /// <summary>
        /// The setter updates the shader keywords only when the value actually changes, so
        /// assigning it every frame costs nothing.
        /// </summary>
        bool Interpolate
        {
            get { return interpolate; }
            set
            {
                if (interpolate == value)
                {
                    return;
                }
                interpolate = value;
                SetShaderKeywords();
            }
        }

        /// <summary>
        /// Same change-only keyword update as Interpolate.
        /// </summary>
        bool UseFlow
        {
            get { return useFlow; }
            set
            {
                if (useFlow == value)
                {
                    return;
                }
                useFlow = value;
                SetShaderKeywords();
            }
        }

        #endregion

        /// <summary>
        /// Retried from LateUpdate until the player has a texture producer and a texture. It then
        /// creates both buffers at that size and runs VideoPrepareAction to read frame rate and
        /// resolution. Finally it pushes the resolution, displacement and flip values to the
        /// material. SetShaderKeywords runs here because TextureResolution has just changed.
        /// </summary>
        private void Initialize()
        {
            if (Initialized)
            {
                return;
            }

            if (videoPlayer.TextureProducer == null)
            {
                return;
            }

            Texture texture = videoPlayer.TextureProducer.GetTexture();
            if (texture == false)
            {
                return;
            }

            previousFrameA = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32) { antiAliasing = 1 };
            previousFrameB = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32) { antiAliasing = 1 };
            previousFrameA.Create();
            previousFrameB.Create();
            TextureResolution = new Vector2Int(texture.width, texture.height);
            SetShaderKeywords();

            // Both buffers start with the same image, so previous and current match until a new
            // frame arrives.
            Graphics.Blit(texture, previousFrameA);
            Graphics.Blit(texture, previousFrameB);

            VideoRenderer.material.SetTexture(ShaderID.previousFrame, previousFrameA);
            VideoRenderer.material.SetTexture(ShaderID.currentFrame, previousFrameA);


            // Must come before the calls below, which read the videoResolution and displacement
            // values it sets.
            VideoPrepareAction();

            VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(texture.width, texture.height));
            VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
            // Screen size is sent only when Initialize runs.
            VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
            VideoRenderer.material.SetInt(ShaderID.displacement, displacement);

            // Tells the shader whether the producer's texture is stored upside down.
            int flip = videoPlayer.TextureProducer.RequiresVerticalFlip() ? 1 : 0;
            VideoRenderer.material.SetInt(ShaderID.flip, flip);
        }

        void OnDisable()
        {
            // Releasing the buffers makes Initialized false, so the first LateUpdate after
            // re-enabling rebuilds them.
            ReleaseRenderTextrures();
        }

        void OnDestroy()
        {
            // The material was created with new in Awake, so Unity does not free it along with the
            // renderer.
            Destroy(VideoRenderer.material);
        }


        /// <summary>
        /// Before initialization it only retries Initialize. Afterwards it chooses between blending
        /// two buffered frames and showing the live texture, then enforces the requested pause
        /// state.
        /// </summary>
        void LateUpdate()
        {
            if (!Initialized)
            {
                Initialize();
                return;
            }


            Texture texture = videoPlayer.TextureProducer.GetTexture();
            if (texture == false)
            {
                return;
            }

            // Blending is used only while playback is slowed below 1x; at 1x or faster the live
            // texture is shown directly.
            if (Interpolate && PlaybackSpeed < 1f)
            {
                // Flow is switched on when the texture size differs from videoResolution, for
                // example a 1688-wide texture mapped to 1280x720 by VideoPrepareAction.
                UseFlow = videoResolution != TextureResolution;
                var currentFrame = this.CurrentFrame;
                var frameNumber = (long)currentFrame;

                // On a new whole frame number, the live texture is copied into the buffer not
                // holding the last frame, so A and B take turns as previous and current.
                if (frameNumber != previousFrame)
                {
                    if (previousFrame != -1)
                    {
                        switchBuffer = !switchBuffer;
                        Graphics.Blit(texture, switchBuffer ? previousFrameB : previousFrameA);
                    }
                    else
                    {
                        // Coming from unblended playback (-1), both buffers are filled so no stale
                        // image enters the blend.
                        Graphics.Blit(texture, previousFrameA);
                        Graphics.Blit(texture, previousFrameB);
                    }

                    // After the toggle, the buffer just written is current and the other one holds
                    // the previous frame.
                    VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? previousFrameA : previousFrameB);
                    VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousFrameB : previousFrameA);

                    previousFrame = frameNumber;
                }

                // Fraction between the two frames, clamped to 0..1: at 74.925 the shift is 0.925.
                var shift = (float) (currentFrame - frameNumber);
                VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
            }
            else
            {
                UseFlow = false;
                // Marks the buffers as stale, so the next blended frame refills both.
                previousFrame = -1;
                VideoRenderer.material.SetTexture(ShaderID.previousFrame, texture);
                VideoRenderer.material.SetTexture(ShaderID.currentFrame, texture);
            }

            // Re-applied every frame so the player follows shouldBePaused whatever started or
            // stopped it.
            if (!shouldBePaused && videoPlayer.Control.IsPaused())
            {
                videoPlayer.Play();
            }

            if (shouldBePaused && !videoPlayer.Control.IsPaused())
            {
                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Closing the current media and releasing the buffers first makes the next LateUpdate
        /// initialize for the new video's texture size.
        /// </summary>
        public void OpenVideo(string videoUrl)
        {
            StopVideo();
            log.Info("videoplayer opening url:" + videoUrl);
            videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoUrl, true);
        }

        /// <summary>
        /// Acts at once and records the intent, which LateUpdate keeps enforcing.
        /// </summary>
        public void Pause()
        {
            log.Info("videoplayer pause");
            videoPlayer.Pause();
            shouldBePaused = true;
        }

        /// <summary>
        /// Acts at once and records the intent, which LateUpdate keeps enforcing.
        /// </summary>
        public void Resume()
        {
            log.Info("videoplayer resume");
            videoPlayer.Play();
            shouldBePaused = false;
        }

        public void StopVideo()
        {
            videoPlayer.Stop();
            videoPlayer.CloseVideo();
            ReleaseRenderTextrures();
        }

        public bool IsPaused => shouldBePaused;

        /// <summary>
        /// Refuses while seeking or paused, and within one second of the last accepted change; for
        /// example, a call 0.4 s after a change returns false and leaves the rate alone.
        /// </summary>
        public bool SetPlaybackSpeed(float playbackSpeed)
        {
            if (IsSeeking || IsPaused)
            {
                return false;
            }

            TimeSpan timeSpan = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange);
            if (timeSpan.TotalSeconds < 1.0)
            {
                return false;
            }

            videoPlayer.Control.SetPlaybackRate(playbackSpeed);
            lastPlaybackSpeedChange = DateTime.UtcNow;

            return true;
        }

        public bool IsSeeking => videoPlayer.Control.IsSeeking();

        /// <summary>
        /// Converts a frame number to milliseconds with FrameRate, so frame 300 at 30 fps becomes
        /// 10000 ms. A running seek blocks a new one unless force is set.
        /// </summary>
        public bool Seek(long frame, bool force = false)
        {
            if (IsSeeking && !force)
            {
                return false;
            }

            log.Info($"Request seek to frame = {frame} time = {TimeSpan.FromSeconds(frame / FrameRate)}");
            videoPlayer.Control.Seek(frame / FrameRate * 1000f);
            return true;
        }


        /// <summary>
        /// Reads the frame rate and maps the decoded width to picture size, displacement and flow
        /// support. Four known widths map to fixed sizes with flow. Any other width uses the
        /// media's own size without flow and keeps the previous displacement.
        /// </summary>
        private void VideoPrepareAction()
        {
            FrameRate = videoPlayer.Info.GetVideoFrameRate();
            videoPlayer.Control.SetTextureProperties(FilterMode.Bilinear, TextureWrapMode.Clamp);

            if (videoPlayer.Info.GetVideoWidth() == 1688)
            {
                videoResolution = new Vector2Int(1280, 720);
                displacement = 40;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.Info.GetVideoWidth() == 2528)
            {
                videoResolution = new Vector2Int(1920, 1080);
                displacement = 64;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.Info.GetVideoWidth() == 3372)
            {
                videoResolution = new Vector2Int(2560, 1440);
                displacement = 128;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.Info.GetVideoWidth() == 1264)
            {
                videoResolution = new Vector2Int(960, 540);
                HasOpticalFlow = true;
                displacement = 32;
            }
            else
            {
                videoResolution = new Vector2Int(videoPlayer.Info.GetVideoWidth(), videoPlayer.Info.GetVideoHeight());
                HasOpticalFlow = false;
            }

            // UseFlow is assigned first, then Interpolate; each setter updates the keywords only
            // if its value changed.
            Interpolate = UseFlow = HasOpticalFlow;

            log.Info($"Video prepared fps:{FrameRate} width:{videoResolution.x} height:{videoResolution.y} opticalflow:{HasOpticalFlow} displacement:{displacement}");

            // Applies the stored pause intent to the newly prepared media.
            if (shouldBePaused)
            {
                videoPlayer.Pause();
            }
            else
            {
                videoPlayer.Play();
            }
        }

        /// <summary>
        /// USE_FLOW needs both UseFlow and a texture size that differs from videoResolution; with
        /// equal sizes the keyword stays off even if UseFlow is true.
        /// </summary>
        void SetShaderKeywords()
        {
            if (Interpolate)
            {
                VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
            }
            else
            {
                VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
            }

            if (UseFlow && videoResolution != TextureResolution)
            {
                VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
            }
            else
            {
                VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
            }
        }

        /// <summary>
        /// Frees the GPU memory and nulls both fields, which is what makes Initialized false.
        /// </summary>
        void ReleaseRenderTextrures()
        {
            if (previousFrameA != null)
            {
                previousFrameA.Release();
                previousFrameA = null;
            }

            if (previousFrameB != null)
            {
                previousFrameB.Release();
                previousFrameB = null;
            }
        }

        /// <summary>
        /// Keyword names that SetShaderKeywords toggles on the material.
        /// </summary>
        private struct ShaderKeyword
        {
            public static string interpolate = "INTERPOLATE";
            public static string useFlow = "USE_FLOW";
        }
    }
}
