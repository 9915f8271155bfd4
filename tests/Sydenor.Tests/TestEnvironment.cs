using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.Headless;
using Xunit;
using Xunit.Sdk;

// The engine's frame loop and Caliburn's IoC are one for the whole process, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Sydenor.Tests.FrameLoopOnTestThread]

namespace Sydenor.Tests
{
    static class TestEnvironment
    {
        /// <summary>Runs frames until the condition holds, failing the test after the given seconds.</summary>
        internal static void RunFramesUntil(Func<bool> condition, double seconds = 15)
        {
            // The condition is checked once more after the loop, so one met on the last frame
            // still passes.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                PlayerLoop.RunFrame();
                // Sleeping between frames lets work off the frame thread move on.
                Thread.Sleep(10);
            } while (!condition() && DateTime.UtcNow < until);
            Assert.True(condition(), "not reached");
        }

        /// <summary>Gives the tests a data folder of their own, not the user's, on the platform of the build (macOS).</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // A new folder per test process, so runs share nothing with each other or with the
            // user's data.
            var path = Path.Combine(Path.GetTempPath(), "sydenor-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
            UnityEngine.Application.platform = UnityEngine.RuntimePlatform.OSXPlayer;
        }
    }

    /// <summary>Each test runs the frames on its own thread: that thread is the frame loop's main thread while it runs
    /// (xunit's synchronization context stays, for the tests' own awaits).</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    sealed class FrameLoopOnTestThread : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            // Binding replaces the thread's synchronization context. It is saved and put back so
            // xunit's stays.
            var context = SynchronizationContext.Current;
            PlayerLoop.BindToCurrentThread();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
