// Stand-in of the app's REST API: the activities ("workouts") of data/workouts.json (the rides of the route records,
// i.e. the virtual partners, by their workoutid) and those imported while the server runs, with the asynchronous
// jobs of their imports. A workout of the data file is described by segments of steady riding, expanded to
// per-second timeseries (distance summed from the speed). The import jobs (with the workouts they keep) are also
// written to a file when one is given, so that they are still known when the server starts again.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class Workouts
    {
        /// <summary>The attribute ids of the timeseries (the client's SydenorAttribute).</summary>
        const int HeartRate = 1, Cadence = 2, Speed = 3, Power = 4, Distance = 12;

        /// <summary>The states of an asynchronous job (the client's ApiAsyncState).</summary>
        public const int Failed = 2, Succeeded = 3, Running = 4, Pending = 5;

        /// <summary>How long an import takes.</summary>
        public static readonly TimeSpan ImportTime = TimeSpan.FromSeconds(2);

        sealed class Job
        {
            public string Id;
            public int UserId;
            public DateTime Started;
            public string Error;
            public JsonObject Workout;
            public int WorkoutId;
        }

        readonly Dictionary<int, JsonObject> workouts = new Dictionary<int, JsonObject>();
        readonly Dictionary<string, Job> jobs = new Dictionary<string, Job>();
        readonly object gate = new object();
        static readonly JsonSerializerOptions JobsJson = new JsonSerializerOptions { IncludeFields = true };
        string jobsFile;
        int nextId;

        Workouts() { }

        public static Workouts Load(string file, string jobsFile = null)
        {
            var store = new Workouts { jobsFile = jobsFile };
            if (jobsFile != null && File.Exists(jobsFile))
                foreach (var job in JsonSerializer.Deserialize<List<Job>>(File.ReadAllText(jobsFile), JobsJson))
                {
                    store.jobs[job.Id] = job;
                    if (job.WorkoutId > 0) store.workouts[job.WorkoutId] = job.Workout;
                }
            foreach (var node in JsonNode.Parse(File.ReadAllText(file)).AsArray())
            {
                var w = node.AsObject().DeepClone().AsObject();
                var segments = w["segments"].AsArray();
                w.Remove("segments");
                w["timeseries"] = Expand(segments);
                store.workouts[(int)w["workoutid"]] = w;
            }
            store.nextId = store.workouts.Keys.DefaultIfEmpty(0).Max() + 1;
            return store;
        }

        /// <summary>Per-second series of segments {"seconds", "speed" (km/h), "power", "cadence", "heartrate"}.</summary>
        static JsonArray Expand(JsonArray segments)
        {
            var series = new[] { HeartRate, Cadence, Speed, Power, Distance }.ToDictionary(a => a, a => new JsonArray());
            double distance = 0;
            foreach (var s in segments)
            {
                for (int i = 0; i < (int)s["seconds"]; i++)
                {
                    double speed = (double)s["speed"];
                    distance += speed / 3.6;
                    series[HeartRate].Add((double)s["heartrate"]);
                    series[Cadence].Add((double)s["cadence"]);
                    series[Speed].Add(speed);
                    series[Power].Add((double)s["power"]);
                    series[Distance].Add(Math.Round(distance, 2));
                }
            }
            return new JsonArray(series.Select(kv => (JsonNode)new JsonObject
            {
                ["meta"] = new JsonObject { ["atributeid"] = kv.Key },
                ["data"] = kv.Value,
            }).ToArray());
        }

        /// <summary>A workout as the API gives it (its timeseries as base64 of zlib JSON), null when there is none.</summary>
        public JsonObject Get(int id)
        {
            lock (gate)
            {
                if (!workouts.TryGetValue(id, out var w)) return null;
                var answer = w.DeepClone().AsObject();
                answer["timeseries"] = ToBase64Zlib(w["timeseries"].ToJsonString());
                return answer;
            }
        }

        /// <summary>Starts importing a workout of the user: the id of its job. It fails (after the import time) when
        /// it is shorter than 30 s, has no samples, or the user has already one that started at the same time.</summary>
        public string Import(int userId, JsonObject workout)
        {
            lock (gate)
            {
                string error = null;
                if ((double)workout["totaltime"] < 30)
                    error = "The activity is too short.";
                else if (!workout["timeseries"].AsArray().Any(t => t?["data"] is JsonArray data && data.Count > 0))
                    error = "The activity has no samples.";
                else if (workouts.Values.Concat(jobs.Values.Where(j => j.Error == null).Select(j => j.Workout)).Any(w =>
                             (int)w["userid"] == userId && (string)w["starttime"] == (string)workout["starttime"]))
                    error = "The activity is already imported.";
                var job = new Job { Id = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)), UserId = userId, Started = DateTime.UtcNow, Error = error, Workout = workout };
                jobs[job.Id] = job;
                SaveJobs();
                return job.Id;
            }
        }

        /// <summary>The state of the user's job: {"id", "state", "statedetail", "workoutid"}; an unknown job has no id
        /// and state None. A job is pending, then running, and done (the workout kept) after the import time.</summary>
        public JsonObject GetState(int userId, string id)
        {
            lock (gate)
            {
                if (id == null || !jobs.TryGetValue(id, out var job) || job.UserId != userId)
                    return new JsonObject { ["id"] = "", ["state"] = 0 };
                var age = DateTime.UtcNow - job.Started;
                int state = age < ImportTime / 4 ? Pending : age < ImportTime ? Running : job.Error == null ? Succeeded : Failed;
                if (state == Succeeded && job.WorkoutId == 0)
                {
                    job.WorkoutId = nextId++;
                    job.Workout["workoutid"] = job.WorkoutId;
                    workouts[job.WorkoutId] = job.Workout;
                    SaveJobs();
                }
                return new JsonObject
                {
                    ["id"] = job.Id,
                    ["state"] = state,
                    ["statedetail"] = state == Failed ? job.Error : null,
                    ["workoutid"] = job.WorkoutId,
                };
            }
        }

        void SaveJobs()
        {
            if (jobsFile != null)
                File.WriteAllText(jobsFile, JsonSerializer.Serialize(jobs.Values.ToList(), JobsJson));
        }

        public static string ToBase64Zlib(string text)
        {
            var output = new MemoryStream();
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
                zlib.Write(Encoding.UTF8.GetBytes(text));
            return Convert.ToBase64String(output.ToArray());
        }

        public static string FromBase64Gzip(string base64)
        {
            using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
