/*
 * Builds HttpClient instances that send the default credentials through the system default proxy,
 * with or without the app's User-Agent.
 */
using System.Net;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    public static class HttpClientFactory
    {
        public static void Configure()
        {
            // Process-wide setting that allows two concurrent connections per endpoint for
            // connections managed by ServicePointManager.
            ServicePointManager.DefaultConnectionLimit = 2;
        }

        public static HttpClient Create()
        {
            return new HttpClient(new HttpClientHandler()
            {
                UseDefaultCredentials = true,
                Proxy = WebRequest.DefaultWebProxy
            });
        }

        public static HttpClient CreateWithUA()
        {
            var client = Create();
            client.DefaultRequestHeaders.UserAgent.TryParseAdd(UserAgentProvider.UserAgent);
            return client;
        }
    }
}
