/*
 * Drives ApiOperation subclasses and the password token call through a real ApiManager whose
 * HttpClient talks to FakeApiServer, with IoC set up to return that manager. The constructor
 * builds a new server, messenger and OAuth2 config for each test. LoginAsync gets the first token
 * pair and sets user id 7, which later tests expect in the published messages. Tests then change
 * the server's state (offline, expired tokens, refused refresh) and check the exceptions, the
 * server's request log and the messages the manager publishes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Xunit;

namespace Sydenor.Tests.Api
{
    /// <summary>ApiOperation and the token calls through ApiManager against a fake server (IoC gives the ApiManager).</summary>
    [Collection("IoC")]
    public class ApiOperationTests
    {
        /// <summary>
        /// Smallest operation the tests need: it GETs the given path and reads the int under
        /// "value" from the JSON answer. So /value gives 42 and /missing gives the server's 404
        /// error.
        /// </summary>
        private sealed class GetValue : ApiOperation<int>
        {
            private readonly string path;
            public GetValue(string path = "/value") => this.path = path;
            protected override string Uri => path;
            protected override int ParseResultObject(IDictionary<string, object> json) => JsonConvertor.GetInt(json, "value");
        }

        private readonly FakeApiServer server = new FakeApiServer();
        private readonly RecordingMessenger messenger = new RecordingMessenger();
        private readonly ApiManager api;

        public ApiOperationTests()
        {
            var config = new OAuth2Config
            {
                ServerUri = new System.Uri("http://api.test/"),
                AccessTokenUri = "oauth2/token",
                ClientId = "client",
                ClientSecret = "secret",
            };
            api = new ApiManager(messenger, new HttpClient(server), config);
            // Every other type resolves to null, so ApiManager is the only service the operations
            // can get through IoC.
            IoC.GetInstance = (type, key) => type == typeof(ApiManager) ? api : null;
        }

        private async Task LoginAsync()
        {
            await new ApiGetTokenPassword("anna@example.com", FakeApiServer.Password).SendAsync();
            // 7 is the user id that the refresh and logout messages are checked against.
            api.SetUserId(7);
        }

        [Fact]
        public async Task LoginByPassword_GivesTheTokenOrRefusesAWrongPassword()
        {
            var token = await new ApiGetTokenPassword("anna@example.com", FakeApiServer.Password).SendAsync();
            Assert.Equal("access1", token.AccessToken);
            Assert.Equal("refresh1", token.RefreshToken);

            // The fake server answers a wrong password with 400 invalid_grant, which surfaces as
            // OAuth2InvalidGrantException.
            await Assert.ThrowsAsync<OAuth2InvalidGrantException>(() => new ApiGetTokenPassword("anna@example.com", "wrong").SendAsync());
        }

        [Fact]
        public async Task NoConnection_ThrowsApiNetworkException_OrGivesDefaultWhenNotAskedToThrow()
        {
            await LoginAsync();
            server.Offline = true;

            // When asked to throw, the network failure surfaces as ApiNetworkException; without
            // the flag the operation gives default(int), which is 0.
            await Assert.ThrowsAsync<ApiNetworkException>(() => new GetValue().SendAsync(true));
            Assert.Equal(0, await new GetValue().SendAsync());
            // The token call throws on a lost connection even though no flag is passed.
            await Assert.ThrowsAsync<ApiNetworkException>(() => new ApiGetTokenPassword("anna@example.com", FakeApiServer.Password).SendAsync());
        }

        [Fact]
        public async Task ErrorAnswer_ThrowsApiErrorExceptionWithStatusCodeAndMessage()
        {
            await LoginAsync();

            // The server's 404 body has error "not_found" and message "No such route", which
            // become Code and Message on the exception.
            var e = await Assert.ThrowsAsync<ApiErrorException>(() => new GetValue("/missing").SendAsync(true));

            Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
            Assert.Equal("not_found", e.Code);
            Assert.Equal("No such route", e.Message);
        }

        [Fact]
        public async Task RefusedToken_IsRefreshedAndTheRequestSentAgain()
        {
            await LoginAsync();
            server.ExpireAccessTokens();

            Assert.Equal(42, await new GetValue().SendAsync(true));

            // Skip(1) drops the login's token POST. What remains is the refused GET with access1,
            // one refresh, and the retried GET with the newly issued access2.
            Assert.Equal(new[] { "GET /value access1", "POST /oauth2/token", "GET /value access2" }, server.Requests.Skip(1));
            // Exactly one message is published: the new refresh token, tied to user 7.
            var changed = Assert.IsType<ApiRefreshTokenChangedMessage>(Assert.Single(messenger.Published));
            Assert.Equal(7, changed.UserId);
            Assert.Equal("refresh2", changed.RefreshToken);
        }

        [Fact]
        public async Task RefusedRefresh_PublishesForceLogoutAndForgetsTheToken()
        {
            await LoginAsync();
            server.ExpireAccessTokens();
            server.RefuseRefresh = true;

            // With the refresh refused, the first 401 surfaces to the caller.
            var e = await Assert.ThrowsAsync<ApiErrorException>(() => new GetValue().SendAsync(true));

            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
            // The server's refusal here is invalid_grant, and InvalidClient is expected to stay
            // false; the client's token is cleared as well.
            var logout = Assert.IsType<ApiForceLogoutMessage>(Assert.Single(messenger.Published));
            Assert.Equal(7, logout.UserId);
            Assert.False(logout.InvalidClient);
            Assert.Null(api.Client.Token);
        }
    }
}
