// Replacement for fastJSON's JSON, handing on to Newtonsoft.Json: objects are written by their public fields and
// their properties that have a setter, enums by name, dates in ISO 8601; Parse gives plain values
// (Dictionary<string, object>, List<object>, string, long, double, bool, null).
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public static partial class JSON
    {
        /// <summary>The parameters used by the calls that take none.</summary>
        public static JSONParameters Parameters = new JSONParameters();

        static readonly MemberResolver WritableOnly = new MemberResolver(false);
        static readonly MemberResolver WithReadOnly = new MemberResolver(true);

        public static string ToJSON(object obj)
        {
            return ToJSON(obj, Parameters);
        }

        public static string ToJSON(object obj, JSONParameters param)
        {
            return JsonConvert.SerializeObject(obj, WriteSettings(param, Formatting.None));
        }

        /// <summary>As ToJSON, indented.</summary>
        public static string ToNiceJSON(object obj, JSONParameters param)
        {
            return JsonConvert.SerializeObject(obj, WriteSettings(param, Formatting.Indented));
        }

        /// <summary>Builds a T from JSON text, honouring "$type" where the text has one.</summary>
        public static T ToObject<T>(string json)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = WritableOnly,
                TypeNameHandling = TypeNameHandling.Auto,
                DateParseHandling = DateParseHandling.DateTime,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                Converters = { new StringEnumConverter() },
            };
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>Reads JSON text into plain values: objects as Dictionary&lt;string, object&gt;, arrays as
        /// List&lt;object&gt;, integers as long, other numbers as double, dates left as strings.</summary>
        public static object Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                return ToPlain(JToken.Load(reader));
            }
        }

        static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var dict = new Dictionary<string, object>(obj.Count);
                    foreach (JProperty property in obj.Properties())
                        dict[property.Name] = ToPlain(property.Value);
                    return dict;
                case JArray array:
                    var list = new List<object>(array.Count);
                    foreach (JToken item in array)
                        list.Add(ToPlain(item));
                    return list;
                case JValue value when value.Value is BigInteger big:
                    return (double)big;
                case JValue value:
                    return value.Value;
                default:
                    return null;
            }
        }

        static JsonSerializerSettings WriteSettings(JSONParameters param, Formatting formatting)
        {
            return new JsonSerializerSettings
            {
                Formatting = formatting,
                ContractResolver = param.ShowReadOnlyProperties ? WithReadOnly : WritableOnly,
                TypeNameHandling = param.UseExtensions && !param.EnableAnonymousTypes ? TypeNameHandling.Auto : TypeNameHandling.None,
                NullValueHandling = param.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                DateTimeZoneHandling = param.UseUTCDateTime ? DateTimeZoneHandling.Utc : DateTimeZoneHandling.Unspecified,
                StringEscapeHandling = param.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default,
                Converters = { new StringEnumConverter() },
            };
        }

        /// <summary>Public fields, and public properties that have a setter of any access (all public
        /// properties when read-only ones are shown); the setter is used when reading.</summary>
        sealed class MemberResolver : DefaultContractResolver
        {
            readonly bool showReadOnly;

            public MemberResolver(bool showReadOnly)
            {
                this.showReadOnly = showReadOnly;
                IgnoreSerializableAttribute = true;
                IgnoreSerializableInterface = true;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info)
                {
                    bool hasSetter = info.GetSetMethod(true) != null;
                    if (hasSetter)
                        property.Writable = true;
                    else if (!showReadOnly)
                        property.Ignored = true;
                }
                return property;
            }
        }
    }
}
