/*
 * Answers HttpClient requests in memory so the API tests run without a network. SendAsync logs
 * each request, then routes by path to the token endpoint, the /value check or a 404. A shared
 * counter numbers the tokens: each grant issues accessN and refreshN, with N one higher than
 * before, and adds accessN to the accepted set. ExpireAccessTokens empties that set, which forces
 * a 401. Tests flip Offline and RefuseRefresh between calls, and RecordingMessenger collects
 * whatever the code under test publishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Sydenor.Tests.Api
{
    /// <summary>
    /// A fake of the API server behind an HttpClient: the OAuth2 token endpoint (password "secret" of
    /// anna@example.com, refresh tokens) and two API paths: /value answers {"value": 42} to a valid bearer token
    /// (401 invalid_token else), /missing answers a 404 error.
    /// </summary>
    internal sealed class FakeApiServer : HttpMessageHandler
    {
        /// <summary>
        /// When true, every request throws HttpRequestException before it is logged, as a refused
        /// connection does.
        /// </summary>
        public bool Offline;
        /// <summary>
        /// When true, refresh_token grants fail with invalid_grant; password grants still succeed.
        /// </summary>
        public bool RefuseRefresh;
        /// <summary>
        /// Each entry is "METHOD path token", trimmed, so a request without a bearer token reads
        /// like "POST /oauth2/token".
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        private readonly HashSet<string> validAccessTokens = new HashSet<string>();
        /// <summary>
        /// Number of grants so far; the first grant gives access1 and refresh1.
        /// </summary>
        private int issued;

        public const string Password = "secret";

        /// <summary>The access tokens given so far stop being accepted.</summary>
        public void ExpireAccessTokens() => validAccessTokens.Clear();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (Offline)
                throw new HttpRequestException("Connection refused");
            string path = request.RequestUri.AbsolutePath;
            Requests.Add($"{request.Method} {path} {request.Headers.Authorization?.Parameter}".TrimEnd());
            if (path == "/oauth2/token")
                return Token(await Form(request));
            if (path == "/value")
                return validAccessTokens.Contains(request.Headers.Authorization?.Parameter ?? "")
                    ? Json(HttpStatusCode.OK, "{\"value\": 42}")
                    : Json(HttpStatusCode.Unauthorized, "{\"error\": \"invalid_token\", \"message\": \"expired\"}");
            return Json(HttpStatusCode.NotFound, "{\"error\": \"not_found\", \"message\": \"No such route\"}");
        }

        private HttpResponseMessage Token(IDictionary<string, string> form)
        {
            // A password grant passes only for the one known user and password. Any other grant
            // passes only if it is refresh_token and refreshes are not refused; the refresh
            // token's value is not checked.
            bool granted = form["grant_type"] == "password"
                ? form["username"] == "anna@example.com" && form["password"] == Password
                : form["grant_type"] == "refresh_token" && !RefuseRefresh;
            if (!granted)
                return Json(HttpStatusCode.BadRequest, "{\"error\": \"invalid_grant\"}");
            issued++;
            validAccessTokens.Add("access" + issued);
            return Json(HttpStatusCode.OK,
                $"{{\"access_token\": \"access{issued}\", \"token_type\": \"Bearer\", \"expires_in\": 60, \"refresh_token\": \"refresh{issued}\"}}");
        }

        private static async Task<IDictionary<string, string>> Form(HttpRequestMessage request)
        {
            string body = await request.Content.ReadAsStringAsync();
            // Splits the URL-encoded body on '&' and '=', reads '+' as a space, then unescapes
            // each key and value.
            return body.Split('&').Select(p => p.Split('='))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
        }

        private static HttpResponseMessage Json(HttpStatusCode status, string body) =>
            new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
    }

    /// <summary>Keeps the published messages.</summary>
    internal sealed class RecordingMessenger : IEventAggregator
    {
        public readonly List<object> Published = new List<object>();

        /// <summary>
        /// Subscriptions are ignored. Publish only records the message and never calls marshal, so
        /// nothing is delivered.
        /// </summary>
        public void Subscribe(object subscriber) { }
        public void Unsubscribe(object subscriber) { }
        public void Publish(object message, System.Action<System.Action> marshal) => Published.Add(message);
    }
}
