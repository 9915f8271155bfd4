using PeldaRia.Logging;
using System;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
    // Methods for current platform
    public abstract class PlatformMethods
    {
        private static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        // Lazy evaluation allows creating PlatformMethods before the device id is needed
        readonly Lazy<string> deviceIdLazy;

        public PlatformMethods()
        {
            // Lazy runs GetDeviceId only on the first DeviceId call, after construction has
            // finished, so overrides may rely on their own fields.
            deviceIdLazy = new Lazy<string>(GetDeviceId);
        }

        // Initialize platform methods
        // Don't use ctor to allow using logger infrastructure / app config, which
        // might not be initialized yet at the point of setting up things in the platform class
        public virtual void Init()
        {
            // Log device id here, so it appears after we have logger ready
            log.Info("Device id: " + this.DeviceId());
        }

        // Get the name of the device
        public virtual string MachineName()
        {
            return Environment.MachineName;
        }

        // Get id of the current device
        public virtual string DeviceId()
        {
            // The default Lazy mode also caches a thrown exception, so after one failure every
            // later call rethrows it.
            return this.deviceIdLazy.Value;
        }

        // Bring the Application window to front
        public virtual void BringAppWindowToFront()
        {
        }

        // Get id of the current device (not cached)
        protected virtual string GetDeviceId()
        {
            // Unity's SystemInfo.deviceUniqueIdentifier should give us what we need
            // Add platform to the end of the device id
            string platformDevId = SystemInfo.deviceUniqueIdentifier;
            // Throwing here makes DeviceId, and therefore Init, fail on platforms without an
            // identifier.
            if (platformDevId == "n/a")
            {
                // Platform doesn't give us a device id
                throw new InvalidOperationException("deviceUniqueIdentifier not supported");
            }

	        string platform = GetPlatform();
	        // Example: identifier "abc" on Windows gives "abc_WINDOWS".
	        return platformDevId + "_" + platform;
	    }

        // Translate current platform to our platform name
        public static string GetPlatform()
        {
            RuntimePlatform platform = Application.platform;
            // Editor and player builds map to the same name, so both give the same suffix.
            // Unlisted platforms throw, which also makes GetDeviceId fail.
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer: return "OSX";

                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "WINDOWS";

                case RuntimePlatform.Android: return "ANDROID";
                case RuntimePlatform.IPhonePlayer: return "IOS";
                case RuntimePlatform.tvOS: return "TVOS";

                default: throw new InvalidOperationException("Unknown platform: " + platform);
            }
        }
    }
}
