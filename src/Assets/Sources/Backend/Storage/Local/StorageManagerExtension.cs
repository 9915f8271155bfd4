/*
 * Adds JSON helpers to any IStorageManager: objects are serialized with fastJSON and the text goes
 * through SaveString and LoadString. Indented output is chosen once from AppConfig when the class
 * initializes.
 */
using System;
using fastJSON;
using PeldaRia;
using PeldaRia.Logging;

namespace Sydenor.Backend.Storage
{
    public static class StorageManagerExtension
    {
        #region Logging

        static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        #endregion

        static bool niceJson = Backend.Settings.AppConfig.StorageNiceJson;

        /// <summary>
        /// A null object is passed on as a null string, which StorageManager turns into a delete.
        /// If serializing fails, the error is logged and the stored value stays unchanged.
        /// </summary>
        public static void SaveJson<T>(this IStorageManager storage, string key, T obj, bool saveType = false)
        {
            if (obj == null)
            {
                storage.SaveString(key, null);
                return;
            }
            string str;
            try
            {
                var jsonParams = fastJSONConfigurer.GetParameters(saveType);
                str = niceJson ? JSON.ToNiceJSON(obj, jsonParams) : JSON.ToJSON(obj, jsonParams);
            }
            catch (Exception e)
            {
                log.Error(e, $"Error serializing {typeof(T)} key: {key}");
                return;
            }
            storage.SaveString(key, str);
        }

        /// <summary>
        /// Bad JSON moves the entry aside via MoveError and yields default(T); an absent or empty
        /// entry also yields default(T).
        /// </summary>
        public static T LoadJson<T>(this IStorageManager storage, string key)
        {
            var jsonStr = storage.LoadString(key);
            if (string.IsNullOrEmpty(jsonStr)) return default(T);
            try
            {
                return JSON.ToObject<T>(jsonStr);
            }
            catch (Exception e)
            {
                log.Error(e, $"Error deserializing {typeof(T)} key: {key}");
                storage.MoveError(key);
                return default(T);
            }
        }
    }
}
