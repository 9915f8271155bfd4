// Stand-in for Unity's crash report handler (headless): keeps the metadata that would go with a crash report.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static partial class CrashReportHandler
    {
        static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        /// <summary>Sets a value; null removes the key.</summary>
        public static void SetUserMetadata(string key, string value)
        {
            lock (metadata)
            {
                if (value == null) metadata.Remove(key);
                else metadata[key] = value;
            }
        }
    }
}
