using System;
using System.IO;
using System.Runtime.CompilerServices;

// The tests share the engine stand-in's frame loop and IoC: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Sydenor.Tests
{
    static class TestEnvironment
    {
        /// <summary>Gives the tests a data folder of their own, not the user's, on the platform of the build (macOS).</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var path = Path.Combine(Path.GetTempPath(), "sydenor-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
            UnityEngine.Application.platform = UnityEngine.RuntimePlatform.OSXPlayer;
        }
    }
}
