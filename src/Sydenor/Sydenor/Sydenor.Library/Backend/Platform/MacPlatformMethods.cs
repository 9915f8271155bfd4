using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
	// Methods for Mac platform
	public class MacPlatformMethods : PlatformMethods
	{
		private static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

		/// <summary>
		/// Yields "OSX_&lt;id&gt;", with the platform first, unlike the base format
		/// "&lt;id&gt;_&lt;platform&gt;".
		/// </summary>
		protected override string GetDeviceId()
		{
			// Add platform to the start of the device id
			return "OSX" + "_" + SystemInfo.deviceUniqueIdentifier;
		}

		// Bring the Application window to front
		public override void BringAppWindowToFront()
		{
			// Do nothing
		}
	}
}
