/*
 * Keeps the whole key-value map as one JSON string under the Unity PlayerPrefs key "data_root"
 * instead of in a file.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using fastJSON;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
    public class PlayPrefsValueStorage : DictionaryValueStorage
    {
        static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        const string DataRootName = "data_root";

        /// <summary>
        /// Passing null skips the base class's file loading. A failed parse logs a warning and
        /// keeps the empty map.
        /// </summary>
        public PlayPrefsValueStorage() : base(null)
        {
            if (PlayerPrefs.HasKey(DataRootName))
            {
                try
                {
                    var json = PlayerPrefs.GetString(DataRootName);
                    keyValues = JSON.ToObject<Dictionary<string, string>>(json);
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "cannot read storage data from playperfs");
                }
            }
        }

        void SaveDataOnUIThread(string data)
        {
            PlayerPrefs.SetString(DataRootName, data);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The JSON snapshot is taken on the calling thread, so later edits do not change it; the
        /// PlayerPrefs write and save are queued to the UI thread through Execute.BeginOnUIThread.
        /// </summary>
        public override void Save()
        {
            var json = JSON.ToJSON(keyValues);
            Execute.BeginOnUIThread(() => SaveDataOnUIThread(json));
        }
    }
}
