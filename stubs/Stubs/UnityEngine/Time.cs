// Stand-in for UnityEngine's Time (headless): frame times from a real clock, advanced by the frame loop.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameStart = -1;

        /// <summary>Scaled seconds since the start, at the beginning of this frame.</summary>
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        const float maximumDeltaTime = 0.33333334f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Starts a frame: advances the clocks by the real time elapsed since the last one.</summary>
        internal static void BeginFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float elapsed = lastFrameStart < 0 ? 0f : (float)(now - lastFrameStart);
            lastFrameStart = now;
            frameCount++;
            unscaledDeltaTime = elapsed;
            unscaledTime = (float)now;
            deltaTime = System.Math.Min(elapsed, maximumDeltaTime) * timeScale;
            time += deltaTime;
        }
    }
}
