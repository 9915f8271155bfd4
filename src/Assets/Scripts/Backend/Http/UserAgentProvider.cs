/*
 * Builds the User-Agent string once per process: the app token, the OS description in parentheses,
 * then platform/app version.
 */
using System;
using MainThreadDispatcher = Sydenor.Utils.MainThreadDispatcher;
using PlatformMethods = Sydenor.Backend.Platform.PlatformMethods;

namespace Sydenor.Backend.Http
{
    public class UserAgentProvider
    {
        /// <summary>
        /// Main components
        /// </summary>
        private const string APP = "ROUVYAPP/1.0";

        /// <summary>
        /// Lazy defers the build until first use, when the static fields below, osVersion included,
        /// are already set. An eager value here would read osVersion while it is still null.
        /// </summary>
        private static Lazy<string> userAgent = new Lazy<string>(GetUserAgent);

        public static string UserAgent => userAgent.Value;

        private static Lazy<string> osVersion = new Lazy<string>(GetOsVersion);

        public static string OsVersion => osVersion.Value;

        private static string GetUserAgent()
        {
            return APP + " (" + OsVersion + ") " + GetPlatform() + "/" + GetAppVersion();
        }

        private static string GetPlatform()
        {
            return PlatformMethods.GetPlatform();
        }

        private static string GetOsVersion()
        {
            return UnityEngine.SystemInfo.operatingSystem;
        }

        private static string GetAppVersion()
        {
            return UnityEngine.Application.version;
        }
    }
}
