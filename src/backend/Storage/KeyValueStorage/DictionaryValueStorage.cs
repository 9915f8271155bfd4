/*
 * In-memory string map implementing IKeyValueStorage, optionally persisted as one JSON object in a
 * file. The constructor loads the file if it exists, edits stay in memory, and Save rewrites the
 * whole file.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using PeldaRia.Logging;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
    public class DictionaryValueStorage : IKeyValueStorage
    {
        static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Protected so subclasses can fill it from another source.
        /// </summary>
        protected Dictionary<string, string> keyValues = new Dictionary<string, string>();
        private string filePath;

        /// <summary>
        /// A read or parse error is logged as a warning and leaves the map empty.
        /// </summary>
        public DictionaryValueStorage(string filePath = null)
        {
            this.filePath = filePath;
            if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
            {
                try
                {
                    var json = System.IO.File.ReadAllText(filePath);
                    keyValues = JSON.ToObject<Dictionary<string, string>>(json);
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "cannot read user setting data from keyvalue json file");
                }
            }
        }

        public void DeleteKey(string key)
        {
            if (keyValues.ContainsKey(key))
            {
                keyValues.Remove(key);
            }
        }

        public string GetString(string key)
        {
            if (keyValues.ContainsKey(key))
            {
                return keyValues[key];
            }
            else return null;
        }

        public bool HasKey(string key)
        {
            return keyValues.ContainsKey(key);
        }

        /// <summary>
        /// With no file path this does nothing, so the storage stays memory-only.
        /// </summary>
        public virtual void Save()
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var json = JSON.ToJSON(keyValues);
                System.IO.File.WriteAllText(filePath, json);
            }
        }

        /// <summary>
        /// Adds or overwrites; nothing reaches the file until Save.
        /// </summary>
        public void SetString(string key, string value)
        {
            keyValues[key] = value;
        }
    }
}
