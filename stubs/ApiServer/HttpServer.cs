// Stand-in of the app's REST API and OAuth2 sign-in server: the HttpListener on 127.0.0.1 that hands each request
// to the handler of its longest matching path family (e.g. "/user/", "/user/route/") and writes its answer.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ApiServer
{
    /// <summary>Answers the requests of one path family.</summary>
    public interface IHandler
    {
        Answer Handle(Request request);
    }

    /// <summary>A request: method, path, parameters (query, and the form of a POST or PUT), headers and its bearer
    /// token's user.</summary>
    public sealed class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Params;
        public NameValueCollection Headers;
        /// <summary>The user of a valid bearer token, 0 when there is none.</summary>
        public int UserId;
        /// <summary>Why there is no user: null, "missing" or "invalid".</summary>
        public string TokenProblem;

        public string this[string name] => Params[name];
    }

    /// <summary>An answer: status, body (text, or Bytes when set, sent at most BytesPerSecond when that is set) and
    /// its content type, extra headers.</summary>
    public sealed class Answer
    {
        public int Status = 200;
        public string Body = "";
        public byte[] Bytes;
        public int BytesPerSecond;
        public string ContentType = "application/json";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Answer Json(JsonNode node, int status = 200) =>
            new Answer { Status = status, Body = node == null ? "null" : node.ToJsonString() };

        /// <summary>An API error: {"error": code, "message": text}.</summary>
        public static Answer Error(int status, string code, string message) =>
            Json(new JsonObject { ["error"] = code, ["message"] = message }, status);

        public static Answer Unauthorized(Request r) =>
            Error(401, "invalid_token", r.TokenProblem == "missing" ? "No access token." : "The access token is invalid or expired.");

        public static Answer NotFound(Request r) => Error(404, "not_found", $"No {r.Method} {r.Path}.");

        public static Answer Redirect(string location)
        {
            var a = new Answer { Status = 302, ContentType = "text/plain", Body = location };
            a.Headers["Location"] = location;
            return a;
        }
    }

    public sealed class HttpServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<KeyValuePair<string, IHandler>> handlers = new List<KeyValuePair<string, IHandler>>();
        readonly Tokens tokens;

        public string Url { get; }

        public HttpServer(int port, Tokens tokens)
        {
            this.tokens = tokens;
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
        }

        /// <summary>Adds the handler of the paths starting by prefix.</summary>
        public void Add(string prefix, IHandler handler) => handlers.Add(new KeyValuePair<string, IHandler>(prefix, handler));

        public void Start() => listener.Start();

        public async Task RunAsync(CancellationToken stop)
        {
            using (stop.Register(() => listener.Stop()))
            {
                while (!stop.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) when (stop.IsCancellationRequested) { break; }
                    _ = Task.Run(() => Serve(context));
                }
            }
        }

        void Serve(HttpListenerContext context)
        {
            Answer answer;
            Request request = null;
            try
            {
                request = Read(context.Request);
                var handler = handlers.Where(h => request.Path.StartsWith(h.Key, StringComparison.Ordinal))
                    .OrderByDescending(h => h.Key.Length).FirstOrDefault().Value;
                answer = handler == null ? Answer.NotFound(request) : handler.Handle(request);
            }
            catch (Exception e)
            {
                answer = Answer.Error(500, "server_error", e.Message);
            }
            Console.WriteLine($"{request?.Method} {context.Request.Url?.PathAndQuery} -> {answer.Status}");
            var response = context.Response;
            try
            {
                response.StatusCode = answer.Status;
                response.ContentType = answer.ContentType + (answer.Bytes == null ? "; charset=utf-8" : "");
                foreach (var h in answer.Headers)
                    response.Headers[h.Key] = h.Value;
                var bytes = answer.Bytes ?? Encoding.UTF8.GetBytes(answer.Body ?? "");
                response.ContentLength64 = bytes.Length;
                int chunk = answer.BytesPerSecond > 0 ? Math.Max(1, answer.BytesPerSecond / 10) : Math.Max(1, bytes.Length);
                for (int sent = 0; sent < bytes.Length; sent += chunk)
                {
                    if (sent > 0) Thread.Sleep(100);
                    response.OutputStream.Write(bytes, sent, Math.Min(chunk, bytes.Length - sent));
                }
                response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cannot answer: " + e.Message);
            }
        }

        Request Read(HttpListenerRequest r)
        {
            var parameters = HttpUtility.ParseQueryString(r.Url.Query);
            if (r.HasEntityBody && (r.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                using var reader = new StreamReader(r.InputStream, Encoding.UTF8);
                parameters.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            var request = new Request { Method = r.HttpMethod, Path = r.Url.AbsolutePath, Params = parameters, Headers = r.Headers };
            string auth = r.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                request.TokenProblem = "missing";
            else if ((request.UserId = tokens.UserOfAccessToken(auth.Substring(7).Trim())) <= 0)
                request.TokenProblem = "invalid";
            return request;
        }
    }
}
