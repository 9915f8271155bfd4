// Stand-in of the app's REST API and OAuth2 sign-in server: the users of data/users.json (password and profile),
// whose profiles change in memory while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class Users
    {
        sealed class User
        {
            public int Id;
            public string Password;
            public JsonObject Profile;
        }

        readonly List<User> users;
        readonly object gate = new object();

        Users(List<User> users) => this.users = users;

        public static Users Load(string file)
        {
            var list = JsonNode.Parse(File.ReadAllText(file)).AsArray().Select(n => new User
            {
                Id = (int)n["profile"]["userid"],
                Password = (string)n["password"],
                Profile = n["profile"].AsObject().DeepClone().AsObject(),
            }).ToList();
            return new Users(list);
        }

        /// <summary>The id of the user whose e-mail or username is login and whose password is password; 0 when none.</summary>
        public int Check(string login, string password)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(u =>
                    string.Equals((string)u.Profile["email"], login, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals((string)u.Profile["username"], login, StringComparison.OrdinalIgnoreCase));
                return user != null && user.Password == password ? user.Id : 0;
            }
        }

        /// <summary>A copy of the user's profile, null when there is no such user.</summary>
        public JsonObject GetProfile(int id)
        {
            lock (gate)
                return users.FirstOrDefault(u => u.Id == id)?.Profile.DeepClone().AsObject();
        }

        /// <summary>Sets the given profile fields and gives the profile's new version (lastupdate).</summary>
        public long Update(int id, IDictionary<string, JsonNode> fields)
        {
            lock (gate)
            {
                var profile = users.First(u => u.Id == id).Profile;
                foreach (var f in fields)
                    profile[f.Key] = f.Value;
                long version = Math.Max((long)profile["lastupdate"] + 1, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                profile["lastupdate"] = version;
                return version;
            }
        }
    }

    /// <summary>The OAuth2 clients (applications) of data/clients.json.</summary>
    public sealed class Clients
    {
        readonly Dictionary<string, string> secrets;

        Clients(Dictionary<string, string> secrets) => this.secrets = secrets;

        public static Clients Load(string file) =>
            new Clients(JsonNode.Parse(File.ReadAllText(file)).AsArray()
                .ToDictionary(n => (string)n["client_id"], n => (string)n["client_secret"]));

        public bool IsKnown(string clientId) => clientId != null && secrets.ContainsKey(clientId);

        public bool Check(string clientId, string clientSecret) =>
            clientId != null && secrets.TryGetValue(clientId, out var secret) && secret == clientSecret;
    }
}
