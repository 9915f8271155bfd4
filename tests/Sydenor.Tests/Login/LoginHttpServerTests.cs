/*
 * Simulates the browser leg of a browser login. RedirectAsync starts a LoginHttpServer, takes its
 * wait task, and fetches RedirectUri with the given query. The STATE marker in the query is
 * replaced by the server's own State, so the states match. The tests then inspect the parsed
 * Response and the returned page. AppConfig is loaded once for the class, since the page is
 * expected to contain AppConfig.MyWeb.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Xunit;

namespace Sydenor.Tests.Login
{
    /// <summary>The browser step of the login through the browser: the sign-in server's redirect reaches
    /// LoginHttpServer on localhost, which takes its query and answers the browser with the login page.</summary>
    public class LoginHttpServerTests
    {
        static LoginHttpServerTests() => AppConfig.Load();

        private static async Task<(LoginHttpServer, string)> RedirectAsync(string query)
        {
            var server = new LoginHttpServer();
            server.Start();
            // The wait task is taken before sending and awaited after the page arrives, so
            // Response is set by the time the tests read it.
            var waiting = server.WaitForRequestAsync();
            using var browser = new HttpClient();
            string page = await browser.GetStringAsync(server.RedirectUri + "?" + query.Replace("STATE", server.State));
            await waiting;
            return (server, page);
        }

        [Fact]
        public async Task TheRedirectWithACodeIsTakenAndAnsweredWithTheLoginPage()
        {
            var (server, page) = await RedirectAsync("code=abc&state=STATE&remember_me=1");

            Assert.Contains(Sydenor.I18n.Backend.Get("loginResponse"), page);
            Assert.Contains(AppConfig.MyWeb, page);
            Assert.Equal("abc", server.Response.Code);
            Assert.Equal(server.State, server.Response.State);
            Assert.True(server.Response.RememberMe);
            Assert.Null(server.Response.GetError());
        }

        [Fact]
        public async Task ARefusedLoginComesBackAsItsError()
        {
            var (server, _) = await RedirectAsync("error=access_denied&error_description=Invalid+password&state=STATE");

            Assert.Null(server.Response.Code);
            // The error and its description are joined with " - ", and the + in the query decodes
            // to a space.
            Assert.Equal("access_denied - Invalid password", server.Response.GetError());
        }
    }
}
