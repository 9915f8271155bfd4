// Stand-in for UnityEngine.Video's VideoPlayer (headless): decodes and draws nothing, but keeps the state and
// the clock of playback. Prepare reads the video's size, frame rate and frame count from its MP4 header (a local
// file, file:// or http(s) URL), then playing advances time in real time by playbackSpeed, raising frameReady for
// each new frame, and a seek (setting frame) raises seekCompleted; errors (unreadable video) raise errorReceived.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Headless;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane,
        CameraNearPlane,
        RenderTexture,
        MaterialOverride,
        APIOnly
    }

    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        static readonly HttpClient http = new HttpClient();

        bool preparing;
        bool playWhenPrepared;
        bool subscribed;
        long lastFrame = -1;
        int prepareGeneration;

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool sendFrameReadyEvents { get; set; }
        /// <summary>
        /// The render mode is only stored in this stub, and no frame reaches a camera, material or
        /// render texture whatever it is set to, whereas Unity draws the video to the target the
        /// mode names.
        /// </summary>
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        /// <summary>
        /// The audio output mode and controlledAudioTrackCount are only stored, and this stub
        /// produces no sound in any mode, whereas Unity sends the video's audio to the chosen
        /// output.
        /// </summary>
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount { get; set; }
        public float playbackSpeed { get; set; } = 1f;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public double frameRate { get; private set; }
        public ulong frameCount { get; private set; }
        public double length => frameRate > 0 ? frameCount / frameRate : 0;

        /// <summary>Seconds into the video.</summary>
        public double time { get; set; }

        /// <summary>The playback clock (the time of the frame being presented).</summary>
        public double clockTime => time;

        /// <summary>The frame presented; setting it seeks there and raises seekCompleted.</summary>
        public long frame
        {
            get => frameRate > 0 ? (long)Math.Floor(time * frameRate + 1e-6) : -1;
            set
            {
                if (!isPrepared) return;
                time = Math.Max(0, Math.Min(value, (long)frameCount - 1)) / frameRate;
                lastFrame = -1;
                PlayerLoop.Post(() => seekCompleted?.Invoke(this));
            }
        }

        /// <summary>Reads the video's header in the background; prepareCompleted (or errorReceived) follows on the frame loop.</summary>
        public void Prepare()
        {
            if (isPrepared || preparing) return;
            if (string.IsNullOrEmpty(url))
            {
                errorReceived?.Invoke(this, "VideoPlayer cannot play url: no url set");
                return;
            }
            preparing = true;
            int generation = ++prepareGeneration;
            string source = url;
            Task.Run(() => Mp4Header.Read(OpenStream(source))).ContinueWith(t => PlayerLoop.Post(() =>
            {
                if (generation != prepareGeneration) return;
                preparing = false;
                if (t.IsFaulted || t.Result == null)
                {
                    playWhenPrepared = false;
                    string reason = t.IsFaulted ? t.Exception.GetBaseException().Message : "no video track found";
                    errorReceived?.Invoke(this, $"VideoPlayer cannot play url {source}: {reason}");
                    return;
                }
                Mp4Header.Info info = t.Result;
                width = info.Width;
                height = info.Height;
                frameRate = info.FrameRate;
                frameCount = info.FrameCount;
                // The texture is created at the video's size, but nothing is ever drawn into it,
                // unlike Unity, which renders the decoded frames into the player's texture.
                texture = new RenderTexture((int)width, (int)height, 0, RenderTextureFormat.ARGB32) { name = "VideoTexture" };
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (playWhenPrepared) Play();
            }));
        }

        static Stream OpenStream(string source)
        {
            if (source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || source.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return new MemoryStream(http.GetByteArrayAsync(source).GetAwaiter().GetResult());
            string path = source.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(source).LocalPath : source;
            return File.OpenRead(path);
        }

        public void Play()
        {
            if (!isPrepared)
            {
                playWhenPrepared = true;
                Prepare();
                return;
            }
            isPlaying = true;
            if (!subscribed)
            {
                PlayerLoop.EngineUpdate += Advance;
                subscribed = true;
            }
        }

        public void Pause()
        {
            if (!isPrepared) { playWhenPrepared = false; return; }
            isPlaying = false;
        }

        /// <summary>Stops and releases the video: it must be prepared again.</summary>
        public void Stop()
        {
            isPlaying = false;
            playWhenPrepared = false;
            isPrepared = false;
            preparing = false;
            prepareGeneration++;
            time = 0;
            lastFrame = -1;
            texture = null;
            if (subscribed)
            {
                PlayerLoop.EngineUpdate -= Advance;
                subscribed = false;
            }
        }

        void Advance()
        {
            if (isDestroyed) { Stop(); return; }
            if (!isPlaying || !enabled || !gameObject.activeInHierarchy) return;
            time += Time.unscaledDeltaTime * playbackSpeed;
            if (length > 0 && time >= length)
            {
                time = length;
                isPlaying = false;
            }
            long current = frame;
            if (current != lastFrame && current < (long)frameCount)
            {
                lastFrame = current;
                if (sendFrameReadyEvents) frameReady?.Invoke(this, current);
            }
        }
    }

    /// <summary>Reads what the player needs from an MP4/MOV header: the video track's size, frame rate and frame count.</summary>
    internal static class Mp4Header
    {
        internal sealed class Info
        {
            public uint Width, Height;
            public double FrameRate;
            public ulong FrameCount;
        }

        internal static Info Read(Stream stream)
        {
            using (stream)
            using (var reader = new BinaryReader(stream))
                return FindVideoTrack(reader, stream.Length);
        }

        static Info FindVideoTrack(BinaryReader r, long end)
        {
            Info found = null;
            foreach (var (type, start, size) in Boxes(r, r.BaseStream.Position, end))
            {
                if (type == "moov") found = FindVideoTrack(r, start + size);
                else if (type == "trak")
                {
                    Info track = ReadTrack(r, start, start + size);
                    if (track != null) return track;
                }
                if (found != null) return found;
                r.BaseStream.Position = start + size;
            }
            return found;
        }

        static Info ReadTrack(BinaryReader r, long start, long end)
        {
            var info = new Info();
            bool video = false;
            uint timescale = 0;
            ulong sampleDelta = 0;
            void Walk(long from, long to)
            {
                foreach (var (type, s, size) in Boxes(r, from, to))
                {
                    switch (type)
                    {
                        case "mdia": case "minf": case "stbl": Walk(s, s + size); break;
                        case "tkhd":
                            r.BaseStream.Position = s + size - 8;
                            info.Width = BigEndian(r) >> 16;
                            info.Height = BigEndian(r) >> 16;
                            break;
                        case "hdlr":
                            r.BaseStream.Position = s + 8;
                            video = FourCC(r) == "vide";
                            break;
                        case "mdhd":
                            byte version = r.ReadByte();
                            r.BaseStream.Position = s + (version == 1 ? 20 : 12);
                            timescale = BigEndian(r);
                            break;
                        case "stts":
                            r.BaseStream.Position = s + 4;
                            uint entries = BigEndian(r);
                            for (uint i = 0; i < entries; i++)
                            {
                                uint count = BigEndian(r), delta = BigEndian(r);
                                info.FrameCount += count;
                                sampleDelta += (ulong)count * delta;
                            }
                            break;
                    }
                    r.BaseStream.Position = s + size;
                }
            }
            Walk(start, end);
            if (!video || timescale == 0 || info.FrameCount == 0) return null;
            info.FrameRate = info.FrameCount * (double)timescale / sampleDelta;
            return info;
        }

        /// <summary>The boxes between two offsets: type, start of the content, size of the content.</summary>
        static System.Collections.Generic.IEnumerable<(string, long, long)> Boxes(BinaryReader r, long from, long to)
        {
            long position = from;
            while (position + 8 <= to)
            {
                r.BaseStream.Position = position;
                long size = BigEndian(r);
                string type = FourCC(r);
                long header = 8;
                if (size == 1) { size = (long)((ulong)BigEndian(r) << 32 | BigEndian(r)); header = 16; }
                else if (size == 0) size = to - position;
                if (size < header || position + size > to) yield break;
                yield return (type, position + header, size - header);
                position += size;
            }
        }

        static string FourCC(BinaryReader r) => System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));

        static uint BigEndian(BinaryReader r)
        {
            byte[] b = r.ReadBytes(4);
            if (b.Length < 4) throw new EndOfStreamException();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }
}
