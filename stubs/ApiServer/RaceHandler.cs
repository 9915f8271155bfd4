// Stand-in of the app's REST API: the online races of data/races.json, their start times counted from the server's
// start. /multiplayer/onlinerace/list, /multiplayer/onlinerace/detail (the race and its racers: the data file's
// riders and the registered users' profiles), /multiplayer/onlinerace/register (POST registers, checking the
// password, the capacity and that the race has not started; DELETE unregisters), kept in memory while the server
// runs; and /multiplayer/server, where the race server stand-in listens (the address it is given, else the data file's).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class RaceHandler : IHandler
    {
        readonly JsonObject server;
        readonly List<JsonObject> riders;
        readonly List<JsonObject> races;
        readonly Dictionary<int, DateTime> startTimes = new Dictionary<int, DateTime>();
        readonly Users users;
        readonly CdnHandler cdn;
        readonly object gate = new object();

        public RaceHandler(string file, Users users, CdnHandler cdn, string raceServer = null)
        {
            var data = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            server = data["server"].AsObject();
            if (raceServer != null)
                server["connectionstring"] = raceServer;
            riders = data["riders"].AsArray().Select(n => n.AsObject()).ToList();
            races = data["races"].AsArray().Select(n => n.AsObject()).ToList();
            var now = DateTime.UtcNow;
            foreach (var race in races)
                startTimes[(int)race["raceid"]] = now.AddMinutes((double)race["startinminutes"]);
            this.users = users;
            this.cdn = cdn;
        }

        public Answer Handle(Request r)
        {
            if (r.UserId <= 0) return Answer.Unauthorized(r);
            switch (r.Method + " " + r.Path)
            {
                case "GET /multiplayer/server":
                    return Answer.Json(server.DeepClone());
                case "GET /multiplayer/onlinerace/list":
                    lock (gate)
                        return Answer.Json(new JsonArray(races.Select(x => (JsonNode)Race(x)).ToArray()));
                case "GET /multiplayer/onlinerace/detail":
                    return WithRace(r, race => Answer.Json(new JsonObject
                    {
                        ["onlinerace"] = Race(race),
                        ["racers"] = new JsonArray(race["registered"].AsArray().Select(id => (JsonNode)Racer((int)id, race)).ToArray()),
                    }));
                case "POST /multiplayer/onlinerace/register": return WithRace(r, race => Register(r, race));
                case "DELETE /multiplayer/onlinerace/register": return WithRace(r, race => Unregister(r, race));
                default: return Answer.NotFound(r);
            }
        }

        Answer WithRace(Request r, Func<JsonObject, Answer> answer)
        {
            if (!int.TryParse(r["raceid"], out int id))
                return Answer.Error(400, "invalid_parameter", "raceid is missing or not a number.");
            var race = races.FirstOrDefault(x => (int)x["raceid"] == id);
            if (race == null) return Answer.Error(404, "not_found", $"No online race {id}.");
            lock (gate)
                return answer(race);
        }

        JsonObject Race(JsonObject race)
        {
            var result = new JsonObject();
            foreach (var key in new[] { "raceid", "name", "status", "routeid", "distance", "owner", "capacity", "devicefilter" })
                result[key] = race[key].DeepClone();
            result["routeprofile"] = cdn.Absolute($"/cdn/images/routes/{(int)race["routeid"]}/profile.png");
            result["owneravatar"] = cdn.Absolute((string)race["owneravatar"]);
            result["starttime"] = startTimes[(int)race["raceid"]].ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            result["passwordrequired"] = race["password"] != null;
            result["registeredusers"] = race["registered"].DeepClone();
            return result;
        }

        JsonObject Racer(int userId, JsonObject race)
        {
            var racer = riders.FirstOrDefault(x => (int)x["userid"] == userId)?.DeepClone().AsObject();
            if (racer == null)
            {
                var profile = users.GetProfile(userId);
                racer = new JsonObject
                {
                    ["userid"] = userId,
                    ["username"] = (string)profile?["username"],
                    ["avatar"] = (string)profile?["avatar"],
                    ["countrycode"] = (string)profile?["countryid"],
                    ["careerlevel_name"] = (string)profile?["careerlevel"]?["name"],
                    ["careerlevel_color"] = (string)profile?["careerlevel"]?["color"],
                    ["ftp"] = profile?["ftp"]?.DeepClone(),
                    ["gender"] = (string)profile?["sex"],
                    ["skincolor"] = (string)profile?["skincolor"],
                    ["jersey_color"] = (string)profile?["jersey_color"],
                    ["jersey_id"] = profile?["jersey_id"]?.DeepClone(),
                };
            }
            string status = (string)race["status"];
            racer["status"] = status == "finished" ? "finished" : status == "running" ? "running" : "registered";
            racer["distance"] = status == "finished" ? race["distance"].DeepClone() : 0;
            return racer;
        }

        Answer Register(Request r, JsonObject race)
        {
            var registered = race["registered"].AsArray();
            if (registered.Any(id => (int)id == r.UserId))
                return Answer.Json(new JsonObject { ["registered"] = true });
            if ((string)race["status"] != "planned" && (string)race["status"] != "entering")
                return Answer.Error(409, "race_started", "The race has already started.");
            if (race["password"] != null && r["password"] != (string)race["password"])
                return Answer.Error(403, "wrong_password", "Wrong password.");
            if (registered.Count >= (int)race["capacity"])
                return Answer.Error(409, "race_full", "The race is full.");
            registered.Add(r.UserId);
            return Answer.Json(new JsonObject { ["registered"] = true });
        }

        Answer Unregister(Request r, JsonObject race)
        {
            var registered = race["registered"].AsArray();
            var node = registered.FirstOrDefault(id => (int)id == r.UserId);
            if (node != null) registered.Remove(node);
            return Answer.Json(new JsonObject { ["registered"] = false });
        }
    }
}
