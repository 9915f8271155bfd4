// Stand-in of the app's REST API and OAuth2 sign-in server: /user/profile, the logged user's profile (GET, with
// his subscription as the data file has it) and its change (PUT, answered by the profile's new version).
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class UserHandler : IHandler
    {
        readonly Users users;

        public UserHandler(Users users) => this.users = users;

        public Answer Handle(Request r)
        {
            if (r.Path != "/user/profile") return Answer.NotFound(r);
            if (r.UserId <= 0) return Answer.Unauthorized(r);
            switch (r.Method)
            {
                case "GET": return Answer.Json(users.GetProfile(r.UserId));
                case "PUT": return Put(r);
                default: return Answer.NotFound(r);
            }
        }

        Answer Put(Request r)
        {
            var fields = new Dictionary<string, JsonNode>();
            foreach (string key in new[] { "sex", "skincolor", "jersey_color" })
                if (r[key] != null) fields[key] = r[key];
            foreach (string key in new[] { "weight", "height", "ftp", "jersey_id" })
            {
                if (r[key] == null) continue;
                if (!double.TryParse(r[key], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return Answer.Error(400, "invalid_parameter", $"{key} is not a number.");
                fields[key] = value % 1 == 0 ? JsonValue.Create((long)value) : JsonValue.Create(value);
            }
            if (fields.TryGetValue("sex", out var sex) && (string)sex != "male" && (string)sex != "female")
                return Answer.Error(400, "invalid_parameter", "sex is male or female.");
            return Answer.Json(users.Update(r.UserId, fields));
        }
    }
}
