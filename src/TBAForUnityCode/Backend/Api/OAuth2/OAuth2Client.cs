/*
 * Sends HTTP requests with an OAuth2 bearer token and renews the access token from the refresh
 * token when needed. Token holds the current pair: SetRefreshToken or either login call sets it,
 * and a successful refresh replaces it and raises TokenRefreshed. SendAsync needs a Token. It
 * refreshes first when the access token is empty; otherwise it retries once after a refresh when
 * the server answers 401 with invalid_token. A refresh that fails as invalid client or invalid
 * grant raises InvalidClient or InvalidGrant and then rethrows.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Utils.Threading;

namespace Sydenor.Backend.Api.OAuth2
{
	public class OAuth2Client
	{
		public readonly OAuth2Config Config;
		public OAuth2Token Token { get; private set; }

		public event EventHandler<OAuth2Token> TokenRefreshed;
		public event EventHandler<OAuth2Token> InvalidGrant;
		public event EventHandler<OAuth2Token> InvalidClient;

		private readonly HttpClient http;
		private readonly OnlyOneTask<bool> getRefreshTokenTask;

		public OAuth2Client(HttpClient http, OAuth2Config config)
		{
			this.http = http ?? throw new ArgumentNullException(nameof(http));
			this.Config = config ?? throw new ArgumentNullException(nameof(config));

			getRefreshTokenTask = new OnlyOneTask<bool>(GetTokenRefreshAsync);
		}

		/// <summary>
		/// Only the refresh token is set, so the next SendAsync finds an empty access token and
		/// refreshes before sending.
		/// </summary>
		public void SetRefreshToken(string refreshToken)
		{
			Token = new OAuth2Token
			{
				RefreshToken = refreshToken
			};
		}

		public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
		{
			if (Token == null)
			{
				throw new OAuth2Exception("No OAuth token, is the user logged in?");
			}

			// 1) first try request if Token is valid
			bool tokenRefreshed = false;
			// An empty access token, as right after SetRefreshToken, forces a refresh before the
			// first attempt. If that refresh reports false, the caller gets a locally built 401
			// and the request itself is never sent.
			if (!Token.IsAccessTokenValid())
			{
				if (!await getRefreshTokenTask.GetOrInvokeAsync())
				{
					return new HttpResponseMessage(HttpStatusCode.Unauthorized)
					{
						RequestMessage = request
					};
				}

				tokenRefreshed = true;
			}

			OAuth2Operations.SetBearerToken(request, Token);
			HttpResponseMessage response = await SendRawAsync(request);

			// 2) retry if Token is invalid
			if (tokenRefreshed || !await OAuth2Operations.IsResponseInvalidToken(response))
			{
				return response;
			}

			// Reached only when the token was not just refreshed and the server reported
			// invalid_token, so a request is retried at most once. If this refresh fails, the
			// original 401 response goes back to the caller.
			if (!await getRefreshTokenTask.GetOrInvokeAsync())
			{
				return response;
			}

			// An HttpRequestMessage cannot be sent twice as is, so the first response is disposed
			// and the request reset through ResetRequestMessage before resending.
			response.Dispose();
			request.ResetRequestMessage();

			OAuth2Operations.SetBearerToken(request, Token);
			response = await SendRawAsync(request);

			return response;
		}

		public async Task<OAuth2Token> GetTokenAuthorizationCodeAsync(string redirectUri, string code)
		{
			// A null result leaves the existing Token untouched; exceptions from the request
			// propagate to the caller.
			var token = await OAuth2Operations.GetTokenAuthorizationCodeAsync(http, Config, redirectUri, code);
			if (token != null)
			{
				Token = token;
			}

			return token;
		}

		public async Task<OAuth2Token> GetTokenPasswordAsync(string username, string password)
		{
			var token = await OAuth2Operations.GetTokenPasswordAsync(http, Config, username, password);
			if (token != null)
			{
				Token = token;
			}

			return token;
		}

		private async Task<bool> GetTokenRefreshAsync()
		{
			// Requires Token to be non-null; an empty refresh token makes OAuth2Operations throw
			// ArgumentNullException, which is not caught here.
			var token = Token;
			try
			{
				token = await OAuth2Operations.GetTokenRefreshAsync(http, Config, token.RefreshToken);
			}
			catch (OAuth2InvalidClientException)
			{
				InvalidClient?.Invoke(this, token);
				throw;
			}
			catch (OAuth2InvalidGrantException)
			{
				InvalidGrant?.Invoke(this, Token);
				throw;
			}

			// A null result, such as from a non-200 reply, keeps the old Token and reports false.
			if (token == null)
			{
				return false;
			}

			Token = token;
			TokenRefreshed?.Invoke(this, token);

			return true;
		}

		private async Task<HttpResponseMessage> SendRawAsync(HttpRequestMessage request)
		{
			return await http.SendAsync(request).ConfigureAwait(false);
		}

	}
}
