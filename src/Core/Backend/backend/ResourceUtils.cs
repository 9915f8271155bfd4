/*
 * Loads JSON text assets bundled through Unity's Resources system and turns them into objects. A
 * missing resource is logged as a warning and yields default(TResult) instead of throwing.
 */
using System;

using AiUnity.NLog.Core;

using fastJSON;

using PeldaRia.Logging;

using UnityEngine;

namespace Sydenor.Backend.Utils
{
    public static class ResourceUtils
    {
        static readonly NLogger log = SydenorLogger.GetLogger();

        public static TResult FromJsonResource<TParam, TResult>(string resourceName, Func<TParam, TResult> parseFunction)
        {
            var asset = Resources.Load<TextAsset>(resourceName);
            if (asset == null)
            {
                log.Warn("Resource \"" + resourceName + "\" not found");
                return default(TResult);
            }
            // fastJSON's Parse returns untyped data, such as dictionaries and lists. The cast to
            // TParam throws InvalidCastException if the JSON root is of another shape.
            return parseFunction((TParam)JSON.Parse(asset.text));
        }

        public static TResult FromJsonResource<TResult>(string resourceName)
        {
            var asset = Resources.Load<TextAsset>(resourceName);
            if (asset == null)
            {
                log.Warn("Resource \"" + resourceName + "\" not found");
                return default(TResult);
            }
            // This overload lets fastJSON map the text straight onto TResult, with no custom parse
            // step.
            return JSON.ToObject<TResult>(asset.text);
        }
    }
}
