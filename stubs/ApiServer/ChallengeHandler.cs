// Stand-in of the app's REST API: the challenges of data/challenges.json, their dates counted in days from the
// server's start. /challenges/list (with whether the user has signed up and completed each) and
// /challenges/register (POST, not for a finished challenge), kept in memory while the server runs.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class ChallengeHandler : IHandler
    {
        readonly JsonArray challenges;
        readonly CdnHandler cdn;
        readonly DateTime today = DateTime.UtcNow.Date;
        readonly object gate = new object();

        public ChallengeHandler(string file, CdnHandler cdn)
        {
            challenges = JsonNode.Parse(File.ReadAllText(file)).AsArray();
            foreach (var c in challenges)
                if (c["signedby"] == null) c["signedby"] = new JsonArray();
            this.cdn = cdn;
        }

        public Answer Handle(Request r)
        {
            if (r.UserId <= 0) return Answer.Unauthorized(r);
            switch (r.Method + " " + r.Path)
            {
                case "GET /challenges/list":
                    lock (gate)
                        return Answer.Json(new JsonArray(challenges.Select(c => (JsonNode)Challenge(c, r.UserId)).ToArray()));
                case "POST /challenges/register": return Register(r);
                default: return Answer.NotFound(r);
            }
        }

        JsonObject Challenge(JsonNode c, int userId)
        {
            var result = new JsonObject();
            foreach (var key in new[] { "id", "title", "descshort", "status" })
                result[key] = c[key].DeepClone();
            result["logo"] = cdn.Absolute((string)c["logo"]);
            result["datefrom"] = Date(c["fromdays"]);
            result["dateto"] = Date(c["todays"]);
            result["issigned"] = Has(c["signedby"], userId);
            result["iscompleted"] = Has(c["completedby"], userId);
            result["racerscount"] = (int)c["racerscount"] + c["signedby"].AsArray().Count;
            return result;
        }

        Answer Register(Request r)
        {
            if (!int.TryParse(r["challengeid"], out int id))
                return Answer.Error(400, "invalid_parameter", "challengeid is missing or not a number.");
            lock (gate)
            {
                var c = challenges.FirstOrDefault(x => (int)x["id"] == id);
                if (c == null) return Answer.Error(404, "not_found", $"No challenge {id}.");
                if ((string)c["status"] == "finished") return Answer.Error(409, "challenge_finished", "The challenge has finished.");
                if (!Has(c["signedby"], r.UserId)) c["signedby"].AsArray().Add(r.UserId);
                return Answer.Json(Challenge(c, r.UserId));
            }
        }

        static bool Has(JsonNode ids, int userId) => ids != null && ids.AsArray().Any(x => (int)x == userId);

        string Date(JsonNode days) => today.AddDays((double)days).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
