using System.IO;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using UnityEngine;

namespace PeldaRia.Logging
{
    public static class LoggerConfigurer
    {
        public static void Configure()
        {
            Configure(Application.isEditor ? "NLogEditor" : "NLog");
        }

        public static void Configure(string assetName)
        {
#if NLOG_ALL
            if (!LoadCustomConfig(assetName))
            {
                LoadDefaultConfig(assetName);
            }
#endif
            NLogManager.Instance.ReconfigExistingLoggers();
        }

        private static bool LoadCustomConfig(string assetName)
        {
            var configName = assetName + ".xml";
            var path = Path.Combine(Application.persistentDataPath, configName);
            if (!File.Exists(path))
                return false;

            Debug.Log("Loading custom log config file.");
            
            var config = new XmlLoggingConfiguration(path, true);
            NLogManager.Instance.Configuration = config;
            
            return true;
        }

        private static void LoadDefaultConfig(string assetName)
        {
#if NLOG_ALL
            var xmlText = Resources.Load<TextAsset>(assetName)?.text;
            if (string.IsNullOrEmpty(xmlText))
            {
                Debug.LogError("Default log config not found.");
                return;
            }
            var config = new XmlLoggingConfiguration(xmlText);
            NLogManager.Instance.Configuration = config;
#endif
        }
    }
}
