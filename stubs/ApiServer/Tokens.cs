// Stand-in of the app's REST API and OAuth2 sign-in server: the tokens it has given (access tokens that expire,
// refresh tokens replaced at each refresh and kept in a file when one is given, so that a user who asked to be
// remembered stays signed in when the server starts again; authorization codes used once).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace ApiServer
{
    public sealed class Tokens
    {
        sealed class Code
        {
            public int UserId;
            public string ClientId;
            public string RedirectUri;
            public DateTime Expires;
        }

        readonly Dictionary<string, (int userId, DateTime expires)> access = new Dictionary<string, (int, DateTime)>();
        readonly Dictionary<string, int> refresh = new Dictionary<string, int>();
        readonly string refreshFile;
        readonly Dictionary<string, Code> codes = new Dictionary<string, Code>();
        readonly object gate = new object();

        public Clients Clients { get; }
        public TimeSpan AccessLifetime { get; }

        public Tokens(Clients clients, TimeSpan accessLifetime, string refreshFile = null)
        {
            Clients = clients;
            AccessLifetime = accessLifetime;
            this.refreshFile = refreshFile;
            if (refreshFile != null && File.Exists(refreshFile))
                refresh = JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(refreshFile));
        }

        void SaveRefreshTokens()
        {
            if (refreshFile != null) File.WriteAllText(refreshFile, JsonSerializer.Serialize(refresh));
        }

        /// <summary>A new access token and refresh token of the user.</summary>
        public (string accessToken, string refreshToken) Issue(int userId)
        {
            lock (gate)
            {
                string a = NewToken(), r = NewToken();
                access[a] = (userId, DateTime.UtcNow + AccessLifetime);
                refresh[r] = userId;
                SaveRefreshTokens();
                return (a, r);
            }
        }

        /// <summary>The user of a valid access token, 0 when it is unknown or expired.</summary>
        public int UserOfAccessToken(string token)
        {
            lock (gate)
            {
                if (!access.TryGetValue(token, out var t)) return 0;
                if (t.expires > DateTime.UtcNow) return t.userId;
                access.Remove(token);
                return 0;
            }
        }

        /// <summary>Takes a refresh token (it can't be used again): its user, 0 when it is unknown.</summary>
        public int UseRefreshToken(string token)
        {
            lock (gate)
            {
                if (token == null || !refresh.Remove(token, out int userId)) return 0;
                SaveRefreshTokens();
                return userId;
            }
        }

        /// <summary>A new authorization code for the user, valid 10 minutes for this client and redirect URI.</summary>
        public string NewCode(int userId, string clientId, string redirectUri)
        {
            lock (gate)
            {
                string code = NewToken();
                codes[code] = new Code { UserId = userId, ClientId = clientId, RedirectUri = redirectUri, Expires = DateTime.UtcNow.AddMinutes(10) };
                return code;
            }
        }

        /// <summary>Takes an authorization code (it can't be used again): its user, 0 when it is unknown, expired or
        /// given to another client or redirect URI.</summary>
        public int UseCode(string code, string clientId, string redirectUri)
        {
            lock (gate)
            {
                if (code == null || !codes.Remove(code, out var c)) return 0;
                return c.ClientId == clientId && c.RedirectUri == redirectUri && c.Expires > DateTime.UtcNow ? c.UserId : 0;
            }
        }

        static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
    }
}
