using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Settings;

// the tests build an ApiManager on a fake server (internal constructor)
[assembly: InternalsVisibleTo("Sydenor.Tests")]

namespace Sydenor.Backend.Api
{
	/// <summary>
	/// The connection to the REST API (AppConfig.ApiUrl) of the logged user: holds the OAuth2 client with the
	/// user's tokens, sends the ApiOperations through it and tells the app when the tokens change or are refused
	/// (ApiRefreshTokenChangedMessage, ApiForceLogoutMessage).
	/// </summary>
	public class ApiManager
	{
		private const string ClientId = "sydenor-desktop";
		private const string ClientSecret = "sydenor-desktop-secret";
		private const string AccessTokenUri = "oauth2/token";

		private static readonly NLogger log = SydenorLogger.GetLogger();

		private readonly IEventAggregator messenger;
		private readonly HttpClient http;
		private SydenorOAuth2Client client;

		public ApiManager(IEventAggregator messenger)
			: this(messenger, HttpClientFactory.CreateWithUA(), CreateConfig(AppConfig.ApiUrl))
		{
		}

		internal ApiManager(IEventAggregator messenger, HttpClient http, OAuth2Config config)
		{
			this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
			this.http = http ?? throw new ArgumentNullException(nameof(http));
			client = CreateClient(config ?? throw new ArgumentNullException(nameof(config)));
		}

		public OAuth2Config Config => client.Config;

		public int UserId => client.UserId;

		internal SydenorOAuth2Client Client => client;

		/// <summary>
		/// Logs the user in with his remembered refresh token: the access token is got with the first request.
		/// </summary>
		public void LoginRemembered(string refreshToken, int userId)
		{
			client = CreateClient(client.Config);
			client.SetRefreshToken(refreshToken);
			client.UserId = userId;
		}

		/// <summary>
		/// The user the current token (got by password or authorization code) belongs to.
		/// </summary>
		public void SetUserId(int userId)
		{
			client.UserId = userId;
		}

		/// <summary>
		/// Forgets the user's tokens.
		/// </summary>
		public void Logout()
		{
			client = CreateClient(client.Config);
		}

		/// <summary>
		/// Sends the request with the user's access token; a refused token is refreshed and the request sent again.
		/// </summary>
		internal Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
		{
			return client.SendAsync(request);
		}

		/// <summary>
		/// The absolute URI of an API path ("/user/profile" or "routes/12") on the API server.
		/// </summary>
		internal Uri GetUri(string path)
		{
			return new Uri(client.Config.ServerUri, path.TrimStart('/'));
		}

		private SydenorOAuth2Client CreateClient(OAuth2Config config)
		{
			var c = new SydenorOAuth2Client(http, config);
			c.TokenRefreshed += OnTokenRefreshed;
			c.InvalidGrant += OnInvalidGrant;
			c.InvalidClient += OnInvalidClient;
			return c;
		}

		private void OnTokenRefreshed(object sender, OAuth2Token token)
		{
			var c = (SydenorOAuth2Client)sender;
			if (c != client || c.UserId <= 0)
			{
				return;
			}
			messenger.PublishOnCurrentThread(new ApiRefreshTokenChangedMessage(c.UserId, token.RefreshToken));
		}

		private void OnInvalidGrant(object sender, OAuth2Token token)
		{
			ForceLogout((SydenorOAuth2Client)sender, false);
		}

		private void OnInvalidClient(object sender, OAuth2Token token)
		{
			ForceLogout((SydenorOAuth2Client)sender, true);
		}

		private void ForceLogout(SydenorOAuth2Client c, bool invalidClient)
		{
			log.Warn($"API: token refresh refused (invalid {(invalidClient ? "client" : "grant")}), user: {c.UserId}");
			var userId = c.UserId;
			if (c == client)
			{
				Logout();
			}
			messenger.PublishOnUIThread(new ApiForceLogoutMessage(userId, invalidClient));
		}

		private static OAuth2Config CreateConfig(Uri apiUrl)
		{
			// the base must end by '/' so that relative paths are put after it
			var serverUri = apiUrl.AbsoluteUri.EndsWith("/") ? apiUrl : new Uri(apiUrl.AbsoluteUri + "/");
			return new OAuth2Config
			{
				ServerUri = serverUri,
				AccessTokenUri = AccessTokenUri,
				ClientId = ClientId,
				ClientSecret = ClientSecret,
			};
		}
	}
}
