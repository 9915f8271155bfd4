// Stand-in of the app's REST API: the routes of data/routes.json. /route/categories, /route/list (by category,
// the favourites category, or a part of the name), /route/detail (geometry, video points, splits), /route/split/
// results, /route/records (the virtual partners: filtered by user name, ordered, paged), /multiplayer/route/
// riderscount, and the user's /user/route/favourite (PUT adds, DELETE removes) and /user/route/rate (POST, 1 to 5),
// which are kept in memory while the server runs. Relative picture and AR file URLs and the videos are served by the
// CdnHandler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class RouteHandler : IHandler
    {
        readonly JsonArray categories;
        readonly List<JsonObject> routes;
        readonly CdnHandler cdn;
        readonly Dictionary<int, JsonArray> videoSets = new Dictionary<int, JsonArray>();
        readonly Dictionary<int, HashSet<int>> favourites = new Dictionary<int, HashSet<int>>();
        readonly Dictionary<(int user, int route), int> ratings = new Dictionary<(int, int), int>();
        readonly object gate = new object();

        public RouteHandler(string file, CdnHandler cdn)
        {
            var data = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            categories = data["categories"].AsArray();
            routes = data["routes"].AsArray().Select(n => n.AsObject()).ToList();
            this.cdn = cdn;
            foreach (var route in routes)
            {
                var points = route["videopoints"].AsArray();
                double seconds = points.Count == 0 ? 0 : (double)points[points.Count - 1]["videotime"];
                var set = new JsonArray();
                foreach (var video in route["videoset"].AsArray())
                {
                    var (url, size) = cdn.AddVideo((int)route["id"], (int)video["quality"], seconds);
                    set.Add(new JsonObject { ["isoflow"] = (bool)video["isoflow"], ["quality"] = (int)video["quality"], ["url"] = url, ["size"] = size });
                }
                videoSets[(int)route["id"]] = set;
                string ar = (string)route["arfileurl"];
                if (ar.StartsWith("/")) cdn.AddFile(ar, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(file), Path.GetFileName(ar))));
            }
        }

        public Answer Handle(Request r)
        {
            if (r.UserId <= 0) return Answer.Unauthorized(r);
            switch (r.Method + " " + r.Path)
            {
                case "GET /route/categories":
                    return Answer.Json(new JsonArray(categories.Select(c => (JsonNode)new JsonObject
                    {
                        ["id"] = (int)c["id"], ["name"] = (string)c["name"], ["picture"] = cdn.Absolute((string)c["picture"]),
                    }).ToArray()));
                case "GET /route/list": return List(r);
                case "GET /route/detail": return WithRoute(r, route => Answer.Json(Detail(route, r.UserId)));
                case "GET /route/split/results": return WithRoute(r, route => Answer.Json(SplitResults(route)));
                case "GET /route/records": return WithRoute(r, route => Records(r, route));
                case "GET /multiplayer/route/riderscount": return WithRoute(r, route => Answer.Json((int)route["liveriders"]));
                case "PUT /user/route/favourite": return WithRoute(r, route => SetFavourite(r.UserId, route, true));
                case "DELETE /user/route/favourite": return WithRoute(r, route => SetFavourite(r.UserId, route, false));
                case "POST /user/route/rate": return WithRoute(r, route => Rate(r, route));
                default: return Answer.NotFound(r);
            }
        }

        Answer WithRoute(Request r, Func<JsonObject, Answer> answer)
        {
            if (!int.TryParse(r["routeid"], out int id))
                return Answer.Error(400, "invalid_parameter", "routeid is missing or not a number.");
            var route = routes.FirstOrDefault(x => (int)x["id"] == id);
            return route == null ? Answer.Error(404, "not_found", $"No route {id}.") : answer(route);
        }

        Answer List(Request r)
        {
            IEnumerable<JsonObject> found = routes;
            if (r["category"] != null)
            {
                if (!int.TryParse(r["category"], out int categoryId))
                    return Answer.Error(400, "invalid_parameter", "category is not a number.");
                var category = categories.FirstOrDefault(c => (int)c["id"] == categoryId);
                if (category == null) return Answer.Error(404, "not_found", $"No category {categoryId}.");
                found = category["favourites"] != null && (bool)category["favourites"]
                    ? found.Where(x => IsFavourite(r.UserId, (int)x["id"]))
                    : found.Where(x => x["categories"].AsArray().Any(c => (int)c == categoryId));
            }
            if (!string.IsNullOrEmpty(r["name"]))
                found = found.Where(x => ((string)x["name"]).Contains(r["name"], StringComparison.OrdinalIgnoreCase));
            return Answer.Json(new JsonArray(found.Select(x => (JsonNode)Info(x, r.UserId)).ToArray()));
        }

        JsonObject Info(JsonObject route, int userId)
        {
            int id = (int)route["id"];
            var info = new JsonObject();
            foreach (var key in new[] { "id", "name", "countrycode", "version", "certification", "length", "upclimb", "maxslope", "avgslope" })
                info[key] = route[key].DeepClone();
            info["arfileurl"] = cdn.Absolute((string)route["arfileurl"]);
            info["videoscreen"] = cdn.Absolute((string)route["videoscreen"]);
            info["profile"] = cdn.Absolute((string)route["profile"]);
            info["videoset"] = videoSets[id].DeepClone();
            lock (gate)
            {
                info["favourite"] = IsFavourite(userId, id);
                var given = ratings.Where(x => x.Key.route == id).Select(x => x.Value).ToList();
                double count = (int)route["ratingcount"] + given.Count;
                info["rating"] = count == 0 ? 0 : (int)Math.Round(((int)route["rating"] * (int)route["ratingcount"] + given.Sum()) / count);
            }
            return info;
        }

        JsonObject Detail(JsonObject route, int userId)
        {
            var detail = Info(route, userId);
            detail["record"] = route["record"].DeepClone();
            detail["userrecord"] = 0;
            foreach (var key in new[] { "geometry", "videopoints", "pois" })
                detail[key] = route[key].DeepClone();
            return detail;
        }

        JsonNode SplitResults(JsonObject route)
        {
            var splits = route["splitresults"].DeepClone();
            foreach (var split in splits.AsArray())
                foreach (var result in split["results"].AsArray())
                    result["avatar"] = cdn.Absolute((string)result["avatar"]);
            return splits;
        }

        Answer Records(Request r, JsonObject route)
        {
            IEnumerable<JsonNode> records = route["records"].AsArray();
            if (!string.IsNullOrEmpty(r["username"]))
                records = records.Where(x => ((string)x["username"]).Contains(r["username"], StringComparison.OrdinalIgnoreCase));
            string orderBy = r["orderby"];
            if (orderBy != null)
            {
                if (orderBy != "username" && orderBy != "duration")
                    return Answer.Error(400, "invalid_parameter", "orderby is username or duration.");
                Func<JsonNode, IComparable> key = orderBy == "username" ? x => (string)x["username"] : x => (long)x["duration"];
                records = r["orderdir"] == "desc" ? records.OrderByDescending(key) : records.OrderBy(key);
            }
            int offset = int.TryParse(r["offset"], out int o) ? Math.Max(0, o) : 0;
            int limit = int.TryParse(r["limit"], out int l) ? Math.Max(0, l) : int.MaxValue;
            return Answer.Json(new JsonArray(records.Skip(offset).Take(limit).Select(x => x.DeepClone()).ToArray()));
        }

        bool IsFavourite(int userId, int routeId)
        {
            lock (gate)
                return favourites.TryGetValue(userId, out var set) && set.Contains(routeId);
        }

        Answer SetFavourite(int userId, JsonObject route, bool add)
        {
            lock (gate)
            {
                if (!favourites.TryGetValue(userId, out var set))
                    favourites[userId] = set = new HashSet<int>();
                if (add) set.Add((int)route["id"]);
                else set.Remove((int)route["id"]);
            }
            return Answer.Json(new JsonObject { ["favourite"] = add });
        }

        Answer Rate(Request r, JsonObject route)
        {
            if (!int.TryParse(r["rating"], out int rating) || rating < 1 || rating > 5)
                return Answer.Error(400, "invalid_parameter", "rating is a number from 1 to 5.");
            lock (gate)
                ratings[(r.UserId, (int)route["id"])] = rating;
            return Answer.Json(new JsonObject { ["rating"] = Info(route, r.UserId)["rating"].DeepClone() });
        }
    }
}
