/*
 * Turns an ActivityData into the form fields of the import request. Single values become invariant
 * strings and the lap, pause and split lists become JSON arrays of plain dictionaries. The
 * statistic goes as JSON only when it is set, and the timeseries are reshaped by FormatTimeseries,
 * then gzipped and base64-encoded. Only "importid" is read from the answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using fastJSON;
using Sydenor.Backend.Api;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Sends a recorded activity to be imported. The server imports it in the background: the result is the id of
    /// its asynchronous job (ApiOperationGetAsyncState), null when it was not taken.
    /// The timeseries go as base64 of gzipped JSON, in the form the API gives them back
    /// ([{"meta": {"atributeid": attribute}, "data": [values]}], speed in km/h, null for a missing value).
    /// </summary>
    public class ApiOperationImportActivity : ApiOperation<string>
    {
        private readonly ActivityData activity;

        public ApiOperationImportActivity(ActivityData activity)
        {
            // Refusing a null activity here lets SetUpParameters read its fields without checks;
            // its list fields may still be null and are handled there.
            this.activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        protected override string Uri => "/workout/import";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // One serializer parameter set is shared by every JSON.ToJSON call below, so all the
            // arrays are written the same way.
            var json = fastJSONConfigurer.GetParameters(false);
            // A null name or device name is sent as an empty string, so the field is never left
            // out.
            p["name"] = activity.Name ?? "";
            p["activitytype"] = ((int) activity.ActivityType).ToString();
            p["trainingtype"] = ((int) activity.TrainingType).ToString();
            p["devicename"] = activity.DeviceName ?? "";
            // Booleans go as "1" or "0".
            p["currentformula"] = activity.CurrentFormula ? "1" : "0";
            p["routeid"] = activity.RouteId.ToString();
            p["onlineraceid"] = activity.OnlineRaceId.ToString();
            p["race"] = activity.Race ? "1" : "0";
            // Invariant culture and a 24-hour clock, so a start at 2:05:09 PM gives "14:05:09"
            // whatever the device's locale; no zone suffix is added.
            p["starttime"] = activity.StartTimeUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            p["totaltime"] = JsonConvertor.Format(activity.TotalTime);
            p["distance"] = JsonConvertor.Format(activity.Distance);
            p["climb"] = JsonConvertor.Format(activity.Climb);
            // A null list is sent as an empty JSON array, not left out; each lap becomes a
            // dictionary with lowercase keys.
            p["laps"] = JSON.ToJSON((activity.Laps ?? new List<ActivityLapData>()).Select(l => new Dictionary<string, object>
            {
                ["name"] = l.Name,
                ["starttime"] = l.StartTime,
                ["endtime"] = l.EndTime,
                ["startdistance"] = l.StartDistance,
                ["enddistance"] = l.EndDistance,
            }).ToList(), json);
            p["pauses"] = JSON.ToJSON((activity.Pauses ?? new List<ActivityPauseData>()).Select(x => new Dictionary<string, object>
            {
                ["starttime"] = x.StartTime,
                ["duration"] = x.Duration,
            }).ToList(), json);
            p["splits"] = JSON.ToJSON((activity.Splits ?? new List<ActivitySplitData>()).Select(s => new Dictionary<string, object>
            {
                ["distance"] = s.Distance,
                ["time"] = s.Time,
            }).ToList(), json);
            // Unlike the lists, the statistic field is left out entirely when no statistic was
            // recorded.
            if (activity.Statistic != null)
            {
                p["statistic"] = JSON.ToJSON(activity.Statistic, json);
            }
            // FormatTimeseries, then JSON text, then gzip bytes, then base64, so the binary
            // payload fits in a text form field.
            p["timeseries"] = Convert.ToBase64String(EncoderUtils.ToGzipBytes(JSON.ToJSON(FormatTimeseries(), json)));
        }

        protected override string ParseResultObject(IDictionary<string, object> json)
        {
            // Only the job id is taken from the answer; it is the id that
            // ApiOperationGetAsyncState asks about.
            return JsonConvertor.GetString(json, "importid");
        }

        private List<Dictionary<string, object>> FormatTimeseries()
        {
            // No timeseries at all are sent as an empty array.
            var timeseries = activity.Timeseries ?? new Dictionary<SydenorAttribute, List<double>>();
            // Each attribute becomes one entry: its numeric id under "meta" and its values under
            // "data". NaN is tested first and becomes null, so a missing speed stays null. A Speed
            // value of 10 (m/s) is sent as 36 (km/h), and values of other attributes pass
            // unchanged.
            return timeseries.Select(t => new Dictionary<string, object>
            {
                ["meta"] = new Dictionary<string, object> { ["atributeid"] = (int) t.Key },
                ["data"] = t.Value.Select(v => double.IsNaN(v) ? (object) null : t.Key == SydenorAttribute.Speed ? v * 3.6 : v).ToList(),
            }).ToList();
        }
    }
}
