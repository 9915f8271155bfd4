/*
 * Plays a video through Unity's VideoPlayer in API-only mode and shows its texture on a child
 * plane with the same frame-blending material. Frames are captured in frameReady events: the first
 * one after preparation creates two buffers. Each later one is copied into the alternate buffer,
 * with its index stored in frameIndex. LateUpdate gives the shader the buffer holding the frame
 * before the newest as previous and the live texture as current, with shift taken from the
 * playback clock minus frameIndex. Seeks run one at a time, tracked by a flag and a start time; a
 * forced seek asked for during another seek is queued and issued when seekCompleted fires or after
 * a two-second timeout.
 */
using System;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.Video;

namespace PeldaRia.Video
{
    public class UnityVideoPlayer : MonoBehaviourWithLog, IVideoPlayer
    {
        private const float DefaultFps = 29.97f;

        private  VideoPlayer videoPlayer;
        /// <summary>
        /// Set when a seek is issued; cleared by seekCompleted or by the two-second timeout in
        /// LateUpdate.
        /// </summary>
        private bool seeking;
        [HideInInspector]
        public int displacement;
        private bool interpolate;
        private bool useFlow;
        private RenderTexture previousFrameA;
        private RenderTexture previousFrameB;
        /// <summary>
        /// Index of the newest frame copied into a buffer by frameReady; StopVideo resets it to -1.
        /// </summary>
        private long frameIndex;
        /// <summary>
        /// Requested pause state, true from the start; applied in prepareCompleted and frameReady.
        /// </summary>
        private bool shoudBePaused = true;
        /// <summary>
        /// Start time of the running seek, used for the timeout.
        /// </summary>
        protected DateTime lastSeek = DateTime.MinValue;
        [Header("Optical Flow Settings")]
        [HideInInspector]
        public Vector2Int videoResolution = Vector2Int.zero;
        /// <summary>
        /// Frame of a forced seek requested during another seek, or -1 when none is queued; only
        /// the latest request is kept.
        /// </summary>
        private long forceSeekFrame = -1;

        public bool Initialized => previousFrameA != null && previousFrameB != null;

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


        /// <summary>
        /// Called through the Interpolate and UseFlow setters. Before Initialize sets
        /// TextureResolution it is zero, so the size check passes; Initialize calls this again with
        /// the real size.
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

        #region shader
        private struct ShaderID {
            public static int previousFrame = Shader.PropertyToID("_PreviousFrame");
            public static int currentFrame = Shader.PropertyToID("_CurrentFrame");
            public static int opticalFlow = Shader.PropertyToID("_OpticalFlow");
            public static int displacement = Shader.PropertyToID("_MaxDisplacement");
            public static int shift = Shader.PropertyToID("_Shift");
            public static int flip = Shader.PropertyToID("_Flip");
            public static int texelSize = Shader.PropertyToID("_TexelSize");
            public static int videoResolution = Shader.PropertyToID("_VideoResolution");
            public static int textureResolution = Shader.PropertyToID("_TextureResolution");
            public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
        }

        private struct ShaderKeyword
        {
            public static string interpolate = "INTERPOLATE";
            public static string useFlow = "USE_FLOW";
        }

        #endregion

        /// <summary>
        /// In API-only mode Unity draws nothing itself, and frames are read from
        /// videoPlayer.texture. Frame-ready events are enabled because buffering and frameIndex
        /// depend on them.
        /// </summary>
        private void Awake()
        {
            videoPlayer = gameObject.AddComponent<VideoPlayer>();
            videoPlayer.playOnAwake = false;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.frameReady += VideoPlayer_frameReady;
            videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
            videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            videoPlayer.errorReceived += VideoPlayer_errorReceived;
            videoPlayer.renderMode = VideoRenderMode.APIOnly;

            GameObject videoMesh = GameObject.CreatePrimitive(PrimitiveType.Plane);
            videoMesh.name = "VideoMesh";
            videoMesh.layer = 9;
            Destroy(videoMesh.GetComponent<MeshCollider>());

            VideoRenderer = videoMesh.GetComponent<MeshRenderer>();

            videoMesh.transform.parent = transform;

            VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
        }

        void OnDisable()
        {
            ReleaseRenderTextrures();
        }

        void OnDestroy()
        {
            // The material was created with new in Awake, so it is destroyed here.
            Destroy(VideoRenderer.material);
        }


        /// <summary>
        /// Does nothing until frameReady has created the buffers. Then it clears a seek stuck for
        /// more than two seconds, sending any queued forced seek. It sends the resolution values
        /// and either blends the buffered previous frame with the live texture or shows the live
        /// texture alone.
        /// </summary>
        public void LateUpdate()
        {
            if (!Initialized)
            {
                return;
            }

            var texture = videoPlayer.texture;
            if (texture == false)
            {
                return;
            }

            if (seeking)
            {
                TimeSpan timeSpan = DateTime.UtcNow.Subtract(lastSeek);
                // For example, a seek issued 2.5 s ago with no seekCompleted is treated as
                // finished.
                if (timeSpan.TotalSeconds > 2)
                {
                    seeking = false;
                    if (forceSeekFrame >= 0)
                    {
                        // Seek runs while seeking is false, so the queued frame is sent rather
                        // than queued again; the queue is cleared afterwards.
                        Seek(forceSeekFrame);
                        forceSeekFrame = -1;
                    }
                    log.Warn ("Seeking timeout...");
                }
            }

            VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(texture.width, texture.height));
            VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
            VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));

            var shift = Shift;

            // Blending needs speed below 1x and the clock less than two frames past the last
            // captured frame. At 30 fps, clock 2.5 s (frame 75) with frameIndex 74 gives shift 1.
            // With frameIndex 72 the shift is 3, and blending is off.
            if (Interpolate && shift < 2 && PlaybackSpeed < 1f)
            {
                UseFlow = videoResolution != TextureResolution;

                // frameReady toggled switchBuffer before writing the newest frame, so the other
                // buffer holds the frame before it.
                VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? previousFrameA : previousFrameB);
                VideoRenderer.material.SetTexture(ShaderID.currentFrame, texture);
                VideoRenderer.material.SetInt(ShaderID.displacement, displacement);

                shift = Mathf.Clamp01(shift);
                VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
            }
            else
            {
                UseFlow = false;
                VideoRenderer.material.SetTexture(ShaderID.previousFrame, texture);
                VideoRenderer.material.SetTexture(ShaderID.currentFrame, texture);
            }
        }

        /// <summary>
        /// Called only from frameReady, and needs a prepared player with a texture. Fills both
        /// buffers with the current image so the first blend has matching inputs.
        /// </summary>
        void Initialize()
        {
            if (Initialized)
            {
                return;
            }
            if (!videoPlayer.isPrepared)
            {
                return;
            }

            var texture = videoPlayer.texture;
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

            Graphics.Blit(texture, previousFrameA);
            Graphics.Blit(texture, previousFrameB);
        }

        /// <summary>
        /// Follows the clock while it is running and within two frames of frameIndex. At or before
        /// time zero, or further ahead, it reports the last captured frame index instead.
        /// </summary>
        public float CurrentFrame { get
            {
                if (videoPlayer.clockTime <= 0 || Shift > 2)
                {
                    return (float)frameIndex;
                }
                else
                {
                    return (float)videoPlayer.clockTime * FrameRate;
                }
            }
        }

        public float FrameRate { get; private set; } = DefaultFps;

        public bool HasOpticalFlow { get; private set; } = false;

        public float PlaybackSpeed => (float)videoPlayer.playbackSpeed;

        public Vector2Int TextureResolution { get; private set;}

        public Renderer VideoRenderer { get; private set; }

        public bool IsPaused => shoudBePaused;

        /// <summary>
        /// Frames the clock has run past the last captured frame; negative when the clock trails
        /// frameIndex.
        /// </summary>
        private float Shift => (float)(videoPlayer.clockTime * FrameRate) - frameIndex;

        /// <summary>
        /// Stopping first drops the buffers, so the first frameReady of the new video rebuilds them
        /// at its size; playback is started in prepareCompleted.
        /// </summary>
        public void OpenVideo(string videoUrl)
        {
            StopVideo();
            videoPlayer.url = videoUrl;
            videoPlayer.Prepare();
        }

        /// <summary>
        /// During a seek the player is not paused directly; frameReady applies the flag once the
        /// seek is over.
        /// </summary>
        public void Pause()
        {
            if (!seeking)
            {
                videoPlayer.Pause();
            }
            shoudBePaused = true;
        }

        public void Resume()
        {
            videoPlayer.Play();
            shoudBePaused = false;
        }

        public void StopVideo()
        {
            videoPlayer.Stop();
            // -1 marks that no frame of the next video has been captured.
            frameIndex = -1;
            ReleaseRenderTextrures();
        }

        /// <summary>
        /// Returns true only when the speed actually changed; there is no time limit here, so any
        /// throttling is up to the caller.
        /// </summary>
        public bool SetPlaybackSpeed(float playbackSpeed)
        {
            if (videoPlayer.playbackSpeed != playbackSpeed)
            {
                videoPlayer.playbackSpeed = playbackSpeed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only one seek runs at a time. A request during a seek is dropped unless force is set, in
        /// which case it replaces any queued frame. Setting videoPlayer.frame starts the seek, and
        /// seekCompleted ends it.
        /// </summary>
        public bool Seek(long frame, bool force = false)
        {
            if (seeking)
            {
                if (force)
                {
                    forceSeekFrame = frame;
                }
                return false;
            }
            else
            {
                seeking = true;
                lastSeek = DateTime.UtcNow;

                log.Info($"Perform seek to frame = {frame} time = {TimeSpan.FromSeconds(frame/FrameRate)}");
                videoPlayer.frame = frame;
                return true;
            }
        }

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
        /// Uses the same width table as the AVProVideoPlayer version to set picture size,
        /// displacement and flow support, then starts playback and pauses again if a pause was
        /// requested.
        /// </summary>
        private void VideoPlayer_prepareCompleted(VideoPlayer source)
        {
            videoPlayer.controlledAudioTrackCount = 0;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            FrameRate = (float)videoPlayer.frameRate;

            if (videoPlayer.width == 1688)
            {
                videoResolution = new Vector2Int(1280, 720);
                displacement = 40;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.width == 2528)
            {
                videoResolution = new Vector2Int(1920, 1080);
                displacement = 64;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.width == 3372)
            {
                videoResolution = new Vector2Int(2560, 1440);
                displacement = 128;
                HasOpticalFlow = true;
            }
            else if (videoPlayer.width == 1264)
            {
                videoResolution = new Vector2Int(960, 540);
                HasOpticalFlow = true;
                displacement = 32;
            }
            else
            {
                videoResolution = new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
                HasOpticalFlow = false;
            }

            // UseFlow is assigned first, then Interpolate; each setter updates the keywords only
            // on change.
            Interpolate = UseFlow = HasOpticalFlow;

            videoPlayer.Play();
            if (shoudBePaused)
            {
                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Tells which buffer got the newest frame (true means B, false means A); toggled in
        /// frameReady and read in LateUpdate.
        /// </summary>
        private bool switchBuffer = true;


        /// <summary>
        /// The first event after preparation only creates the buffers. Each later event copies the
        /// frame into the buffer not holding the previous one and records its index. Unless a seek
        /// is running, it then re-applies the pause intent.
        /// </summary>
        private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
        {
            if (!Initialized)
            {
                Initialize();
                return;
            }

            switchBuffer = !switchBuffer;

            Graphics.Blit(videoPlayer.texture, switchBuffer ? previousFrameB : previousFrameA);
            frameIndex = frameIdx;

            if (!seeking)
            {
                if (shoudBePaused)
                {
                    videoPlayer.Pause();
                }
                else
                {
                    videoPlayer.Play();
                }
            }
        }

        /// <summary>
        /// Issues the queued forced seek if there is one, otherwise resumes play; the next
        /// frameReady pauses again if a pause was requested.
        /// </summary>
        private void VideoPlayer_seekCompleted(VideoPlayer source)
        {
            seeking = false;
            log.Info("Seek finished");

            if (forceSeekFrame >= 0)
            {
                Seek(forceSeekFrame);
                forceSeekFrame = -1;
            }
            else
            {
                videoPlayer.Play();
            }
        }

        private void VideoPlayer_errorReceived(VideoPlayer source, string message)
        {
            // Errors are only logged, and the seeking flag and other state are left as they are.
            log.Error("VideoPlayer error: " + message);
        }
    }
}
