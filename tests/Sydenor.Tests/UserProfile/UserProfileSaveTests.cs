/*
 * One test saves an edited profile through UserManager.SaveUser and checks what it does. It uses
 * the real UserManager, UserDao, StorageManager and ApiManager, with HTTP answered by the
 * in-memory ProfileServer and services resolved through IoC from a dictionary. The stored file
 * changes at once. The PUT to the server happens later, so the test runs frames until the file's
 * LastUpdate takes the version the server returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Tests.Api;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.UserProfile
{
    /// <summary>What the profile screen saves on closing (IUserManager.SaveUser): kept in the user's file and sent to
    /// the API server, whose newer version the file then takes.</summary>
    [Collection("IoC")]
    public class UserProfileSaveTests
    {
        /// <summary>The API's profile: GET gives the server's copy, PUT takes the changed fields and gives the new version.</summary>
        private sealed class ProfileServer : HttpMessageHandler
        {
            /// <summary>
            /// The user id matches both the server's GET answer and the UserManager's starting
            /// data.
            /// </summary>
            public const int UserId = 101;
            /// <summary>
            /// This value is above int.MaxValue, so the final check also shows the returned version
            /// is kept without narrowing to int.
            /// </summary>
            public const long NewVersion = 4000000000;
            /// <summary>
            /// Each PUT body is recorded as a map of field name to unescaped value.
            /// </summary>
            public readonly List<Dictionary<string, string>> Puts = new List<Dictionary<string, string>>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The token endpoint answers with a fixed token set, so the remembered login made
                // in the constructor can get an access token.
                if (request.RequestUri.AbsolutePath == "/oauth2/token")
                    return Json("{\"access_token\": \"a\", \"token_type\": \"Bearer\", \"expires_in\": 60, \"refresh_token\": \"r\"}");
                // Every GET gets the same server copy of the profile, and every other method is
                // handled as a profile PUT.
                if (request.Method == HttpMethod.Get)
                    return Json("{\"userid\": 101, \"lastupdate\": 1700000000, \"username\": \"anna.rider\", \"sex\": \"female\", \"units\": \"metric\"," +
                                " \"weight\": 62, \"height\": 170, \"ftp\": 210, \"subscription\": {\"type\": \"NONE\"}}");
                string body = await request.Content.ReadAsStringAsync();
                // The body is read as form fields: pairs split on '&', names split from values on
                // '=', and values unescaped.
                Puts.Add(body.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1])));
                // The PUT reply is the bare new version number.
                return Json(NewVersion.ToString());
            }

            private static HttpResponseMessage Json(string body) =>
                new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }

        private readonly ProfileServer server = new ProfileServer();
        private readonly UserDao userDao;
        private readonly UserManager userManager;

        /// <summary>
        /// The static constructor loads AppConfig once before any test, which sets DataDir for the
        /// constructor below.
        /// </summary>
        static UserProfileSaveTests() => AppConfig.Load();

        public UserProfileSaveTests()
        {
            // PlayerLoop is bound to the test thread, so the frames the test runs are run here.
            PlayerLoop.BindToCurrentThread();
            // The data folder is emptied so each test starts with no stored user file.
            if (Directory.Exists(AppConfig.DataDir)) Directory.Delete(AppConfig.DataDir, true);
            var messenger = new RecordingMessenger();
            var storage = new StorageManager();
            userDao = new UserDao(storage);
            var config = new OAuth2Config { ServerUri = new Uri("http://api.test/"), AccessTokenUri = "oauth2/token", ClientId = "client", ClientSecret = "secret" };
            var api = new ApiManager(messenger, new HttpClient(server), config);
            api.LoginRemembered("r", ProfileServer.UserId);
            var services = new Dictionary<Type, object>
            {
                { typeof(IEventAggregator), messenger }, { typeof(IStorageManager), storage }, { typeof(UserDao), userDao },
                { typeof(ApiManager), api }, { typeof(PlatformMethods), new MacPlatformMethods() },
            };
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : null;
            // The starting data has the same id, LastUpdate, weight, height and FTP as the
            // server's GET answer.
            userManager = new UserManager(new UserData { Id = ProfileServer.UserId, LastUpdate = 1700000000, Weight = 62, Height = 170, Ftp = 210 }, true);
        }

        [Fact]
        public void TheEditedProfileIsKeptAndSentToTheServerWhoseVersionItTakes()
        {
            var user = userManager.GetUser();
            user.Weight = 64.5f;
            user.Ftp = 230;
            user.JerseyColor = "1E90FF";

            userManager.SaveUser(user);
            // SaveUser writes the file before any frame has run, so the new weight is already
            // stored.
            Assert.Equal(64.5f, userDao.Load(ProfileServer.UserId).Weight);
            // Frames run up to 300 times with 10 ms sleeps, about three seconds, until the stored
            // LastUpdate becomes the server's version.
            for (int i = 0; i < 300 && userDao.Load(ProfileServer.UserId).LastUpdate != ProfileServer.NewVersion; i++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            }

            var put = Assert.Single(server.Puts);
            // Field values arrive as text: the weight as "64.5", and the jersey colour under
            // jersey_color.
            Assert.Equal("64.5", put["weight"]);
            Assert.Equal("230", put["ftp"]);
            Assert.Equal("1E90FF", put["jersey_color"]);
            Assert.Equal(ProfileServer.NewVersion, userDao.Load(ProfileServer.UserId).LastUpdate);
        }
    }
}
