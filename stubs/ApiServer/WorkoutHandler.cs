// Stand-in of the app's REST API: /workout/detail (GET workoutid: an activity with its timeseries, e.g. a virtual
// partner's ride) and /workout/import (POST: an activity recorded by the app, answered by the id of its import
// job, whose state /async/state gives).
using System;
using System.Globalization;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class WorkoutHandler : IHandler
    {
        readonly Workouts workouts;
        readonly Users users;

        public WorkoutHandler(Workouts workouts, Users users)
        {
            this.workouts = workouts;
            this.users = users;
        }

        public Answer Handle(Request r)
        {
            if (r.UserId <= 0) return Answer.Unauthorized(r);
            if (r.Path == "/workout/detail" && r.Method == "GET") return Detail(r);
            if (r.Path == "/workout/import" && r.Method == "POST") return Import(r);
            return Answer.NotFound(r);
        }

        Answer Detail(Request r)
        {
            var workout = int.TryParse(r["workoutid"], out int id) ? workouts.Get(id) : null;
            return workout == null ? Answer.Error(404, "not_found", $"No workout {r["workoutid"]}.") : Answer.Json(workout);
        }

        Answer Import(Request r)
        {
            if (!DateTime.TryParseExact(r["starttime"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return Answer.Error(400, "invalid_parameter", "starttime is not a date (yyyy-MM-dd HH:mm:ss).");
            var workout = new JsonObject
            {
                ["userid"] = r.UserId,
                ["username"] = (string)users.GetProfile(r.UserId)["username"],
                ["currentweight"] = users.GetProfile(r.UserId)["weight"]?.DeepClone(),
                ["name"] = r["name"] ?? "",
                ["starttime"] = r["starttime"],
                ["devicename"] = r["devicename"] ?? "",
            };
            foreach (string key in new[] { "routeid", "onlineraceid", "trainingtype", "activitytype", "race", "totaltime", "distance", "climb" })
            {
                if (!double.TryParse(r[key] ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return Answer.Error(400, "invalid_parameter", $"{key} is not a number.");
                workout[key] = value;
            }
            try
            {
                foreach (string key in new[] { "laps", "pauses", "splits" })
                    workout[key] = JsonNode.Parse(r[key] ?? "[]").AsArray();
                workout["timeseries"] = JsonNode.Parse(Workouts.FromBase64Gzip(r["timeseries"] ?? "")).AsArray();
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is System.Text.Json.JsonException || e is System.IO.InvalidDataException)
            {
                return Answer.Error(400, "invalid_parameter", "Malformed laps, pauses, splits or timeseries: " + e.Message);
            }
            return Answer.Json(new JsonObject { ["importid"] = workouts.Import(r.UserId, workout) });
        }
    }
}
