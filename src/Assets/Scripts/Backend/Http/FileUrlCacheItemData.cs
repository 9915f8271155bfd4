/*
 * Persisted index entry for one cached file; DataMember names set the short keys, and LastModified
 * stays null until a value is known.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Http
{
    public class FileUrlCacheItemData
    {
        [DataMember(Name = "key")] public string Key;
        [DataMember(Name = "url")] public string Url;
        [DataMember(Name = "etag")] public string ETag;
        [DataMember(Name = "lm")] public DateTime? LastModified;
        [DataMember(Name = "lf")] public DateTime LastRefreshed;
    }
}
