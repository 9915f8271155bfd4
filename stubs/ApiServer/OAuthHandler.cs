// Stand-in of the app's REST API and OAuth2 sign-in server: /oauth2/token (grants password, authorization_code and
// refresh_token, answered as OAuth2 does) and /oauth2/authorize (the browser login: redirects to redirect_uri with a
// code for the user given by username and password in the query, or shows a form asking for them).
using System;
using System.Net;
using System.Text.Json.Nodes;
using System.Web;

namespace ApiServer
{
    public sealed class OAuthHandler : IHandler
    {
        readonly Users users;
        readonly Tokens tokens;

        public OAuthHandler(Users users, Tokens tokens)
        {
            this.users = users;
            this.tokens = tokens;
        }

        public Answer Handle(Request r)
        {
            if (r.Path == "/oauth2/token" && r.Method == "POST") return Token(r);
            if (r.Path == "/oauth2/authorize" && r.Method == "GET") return Authorize(r);
            return Answer.NotFound(r);
        }

        Answer Token(Request r)
        {
            if (!tokens.Clients.Check(r["client_id"], r["client_secret"]))
                return OAuthError(401, "invalid_client", "Client authentication failed.");
            int userId;
            switch (r["grant_type"])
            {
                case "password":
                    userId = users.Check(r["username"], r["password"]);
                    if (userId <= 0) return OAuthError(400, "invalid_grant", "Invalid username and password combination.");
                    break;
                case "authorization_code":
                    userId = tokens.UseCode(r["code"], r["client_id"], r["redirect_uri"]);
                    if (userId <= 0) return OAuthError(400, "invalid_grant", "Invalid authorization code.");
                    break;
                case "refresh_token":
                    // The refresh token is taken without the client that asks for it, while OAuth2
                    // has the server check that the token was issued to that client.
                    userId = tokens.UseRefreshToken(r["refresh_token"]);
                    if (userId <= 0) return OAuthError(400, "invalid_grant", "Invalid refresh token.");
                    break;
                default:
                    return OAuthError(400, "unsupported_grant_type", "Grant type not supported.");
            }
            var (accessToken, refreshToken) = tokens.Issue(userId);
            return Answer.Json(new JsonObject
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = (int)tokens.AccessLifetime.TotalSeconds,
                ["refresh_token"] = refreshToken,
            });
        }

        Answer Authorize(Request r)
        {
            string redirectUri = r["redirect_uri"];
            // A missing redirect_uri is refused here, while OAuth2 lets a client leave it out when
            // it has one registered.
            if (!tokens.Clients.IsKnown(r["client_id"]) || !Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
                return OAuthError(400, "invalid_request", "Unknown client or no redirect_uri.");
            if (r["response_type"] != "code")
                return RedirectBack(r, "error=unsupported_response_type");
            if (string.IsNullOrEmpty(r["username"]) || r["password"] == null)
                return LoginForm(r);
            int userId = users.Check(r["username"], r["password"]);
            if (userId <= 0)
                return RedirectBack(r, "error=access_denied&error_description=" + HttpUtility.UrlEncode("Invalid username and password combination."));
            string code = tokens.NewCode(userId, r["client_id"], redirectUri);
            return RedirectBack(r, "code=" + code + (r["remember_me_hint"] == "yes" ? "&remember_me=1" : ""));
        }

        static Answer RedirectBack(Request r, string query)
        {
            string uri = r["redirect_uri"];
            string state = r["state"] == null ? "" : "&state=" + HttpUtility.UrlEncode(r["state"]);
            return Answer.Redirect(uri + (uri.Contains('?') ? "&" : "?") + query + state);
        }

        /// <summary>A page asking for the user's login and password, sent back to /oauth2/authorize with the request's parameters.</summary>
        static Answer LoginForm(Request r)
        {
            string hidden = "";
            foreach (string key in r.Params.AllKeys)
            {
                if (key == null || key == "username" || key == "password") continue;
                hidden += $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(key)}\" value=\"{WebUtility.HtmlEncode(r[key])}\">\n";
            }
            return new Answer
            {
                ContentType = "text/html",
                Body = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Sydenor login</title></head><body>\n" +
                       "<form method=\"get\" action=\"/oauth2/authorize\">\n" + hidden +
                       "<p>E-mail <input name=\"username\"></p>\n<p>Password <input name=\"password\" type=\"password\"></p>\n" +
                       "<p><button type=\"submit\">Log in</button></p>\n</form></body></html>\n",
            };
        }

        static Answer OAuthError(int status, string error, string description) =>
            Answer.Json(new JsonObject { ["error"] = error, ["error_description"] = description }, status);
    }
}
