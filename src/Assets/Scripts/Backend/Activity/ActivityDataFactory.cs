/*
 * Builds an ActivityApiData from a server JSON object. The id and rider weight are read directly.
 * The "timeseries" field is a base64, zlib-compressed JSON list, which is unpacked, parsed and
 * turned into one list of doubles per known attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fastJSON;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity
{
    public static class ActivityDataFactory
    {
        private static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        public static ActivityApiData ParseVirtualPartnerActivity(IDictionary<string, object> json)
        {
            var id = JsonConvertor.GetInt(json, "workoutid", 0);
            var timeseriesBase64 = JsonConvertor.GetString(json, "timeseries");
            List<object> timeseriesList; 
            try
            {
                timeseriesBase64 = EncoderUtils.FromBase64ZlibCompressedString(timeseriesBase64);
                timeseriesList = (List<object>) JSON.Parse(timeseriesBase64) ?? new List<object>(0);
            }
            catch (Exception e)
            {
                // Decoding or parsing failures, including a parsed value that is not a list,
                // surface as ArgumentException carrying the workout id.
                throw new ArgumentException($"Wrong timeseries format for id: {id}", e);
            }
            
            // Entries rejected by ParseJsonTimeseries are dropped; ToDictionary throws if two
            // entries carry the same attribute.
            var timeseries = timeseriesList
                .Cast<IDictionary<string, object>>()
                .Select(ParseJsonTimeseries)
                .Where(t => t != null)
                .ToDictionary(t => t.Item1, t => t.Item2);

            return new ActivityApiData()
            {
                Id = id,
                UserWeight = JsonConvertor.GetFloat(json, "currentweight", 0f),
                Timeseries = timeseries
            };
        }

        private static Tuple<SydenorAttribute, List<double>> ParseJsonTimeseries(IDictionary<string, object> json)
        {
            // The attribute id sits in the entry's "meta" object under the key spelled
            // "atributeid"; ids not defined in SydenorAttribute are logged and skipped.
            var attribute = (SydenorAttribute) JsonConvertor.GetInt((IDictionary<string, object>) json["meta"], "atributeid");
            if (!Enum.IsDefined(typeof(SydenorAttribute), attribute))
            {
                log.Error("ParseJsonTimeseries unknown attribute: " + attribute);
                return null;
            }
            
            var data = (List<object>) json["data"];
            if (data == null)
            {
                log.Error("ParseJsonTimeseries no data for attribute: " + attribute);
                return null;
            }

            var dataDoubles = data.Select(x => JsonConvertor.ParseDouble(x));
            if (attribute == SydenorAttribute.Speed)
            {
                // Speed samples are divided by 3.6, the km/h to m/s factor, so 36 becomes 10.
                dataDoubles = dataDoubles
                    .Select(x => x / 3.6f);
            }
            
            // ToList runs the lazy Select chain once, parsing every sample here.
            var doubles = dataDoubles.ToList();
            return Tuple.Create(attribute, doubles);
        }
    }
}
