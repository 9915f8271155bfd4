// Stand-in for UnityEngine's SystemInfo, Random and JsonUtility (headless): the machine's real OS description and
// a device id kept in persistentDataPath; random numbers; JSON through Newtonsoft.Json.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        static string deviceId;

        public static string operatingSystem => RuntimeInformation.OSDescription;

        /// <summary>An id of this device, made once and kept in persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId != null) return deviceId;
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (File.Exists(file)) deviceId = File.ReadAllText(file).Trim();
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, deviceId);
                }
                return deviceId;
            }
        }
    }

    public static partial class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            lock (random) return minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    public static partial class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
