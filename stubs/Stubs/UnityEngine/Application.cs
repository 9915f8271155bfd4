// Stand-in for UnityEngine's Application (headless): the product's identity, the platform, a real
// persistentDataPath, URLs opened (recorded and printed), and quitting.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        tvOS = 31
    }

    public static partial class Application
    {
        static string dataPath;
        static readonly List<string> openedUrls = new List<string>();

        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Sydenor";
        public static string companyName { get; set; } = "Sydenor";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor;
        public static bool isPlaying => true;
        public static bool isQuitting { get; private set; }

        /// <summary>UNITY_PERSISTENT_DATA_PATH when set, else ~/.config/unity3d/companyName/productName; created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                    Directory.CreateDirectory(path);
                    dataPath = path;
                }
                return dataPath;
            }
        }

        /// <summary>The URLs opened so far (no browser is started here).</summary>
        public static IReadOnlyList<string> OpenedUrls => openedUrls;

        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Console.Error.WriteLine("Application.OpenURL: " + url);
        }

        /// <summary>Raised once when the application quits (at the end of the frame after Quit()).</summary>
        public static event Action quitting;

        /// <summary>The exit code asked for by Quit(exitCode).</summary>
        public static int exitCode { get; private set; }

        /// <summary>Asks to quit: quitting is raised at the end of the frame; the start program then ends its frame loop
        /// (isQuitting is set) and exits with exitCode.</summary>
        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            isQuitting = true;
            Application.exitCode = exitCode;
        }

        static bool quittingRaised;

        internal static void RaiseQuittingIfAsked()
        {
            if (!isQuitting || quittingRaised) return;
            quittingRaised = true;
            quitting?.Invoke();
        }
    }
}
