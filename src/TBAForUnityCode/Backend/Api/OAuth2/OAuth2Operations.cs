/*
 * Performs OAuth2 token requests and classifies error responses. Each public Get*Token method
 * checks its required fields, builds a grant-specific form and passes it to GetTokenAsync.
 * GetTokenAsync adds the client id, secret and optional scope, POSTs the form url-encoded to
 * ServerUri combined with AccessTokenUri, and turns the JSON reply into an OAuth2Token. Recognised
 * rejections become OAuth2InvalidClientException or OAuth2InvalidGrantException; other failures
 * are logged and give null. The IsResponse* helpers detect error codes by searching the body text
 * for the quoted code.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Utils;

using fastJSON;
using System.Net.Http.Headers;
using PeldaRia.Logging;
using PeldaRia.Utils;
using AiUnity.NLog.Core;

namespace Sydenor.Backend.Api.OAuth2
{
	public static class OAuth2Operations
	{
		private static NLogger log = SydenorLogger.GetLogger();

		public static void SetBearerToken(HttpRequestMessage request, string token)
		{
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
		}

		public static void SetBearerToken(HttpRequestMessage request, OAuth2Token token)
		{
			SetBearerToken(request, token.AccessToken);
		}

		public static async Task<bool> IsResponseInvalidToken(HttpResponseMessage response)
		{
			// Matches a 401 whose body contains the quoted text "invalid_token" anywhere; the body
			// is searched as plain text, not parsed as an error field.
			return response.StatusCode == HttpStatusCode.Unauthorized
				   && (await response.Content.ReadAsStringAsync().ConfigureAwait(false))?.Contains(@"""invalid_token""") == true;
		}

		public static async Task<bool> IsResponseInvalidGrant(HttpResponseMessage response)
		{
			return response.StatusCode == HttpStatusCode.BadRequest
				   && (await response.Content.ReadAsStringAsync().ConfigureAwait(false))?.Contains(@"""invalid_grant""") == true;
		}

		public static async Task<bool> IsResponseInvalidAppClient(HttpResponseMessage response)
		{
			// Unlike the other two checks, this one ignores the status code; GetTokenAsync calls
			// it only after it has seen a 401.
			return (await response.Content.ReadAsStringAsync().ConfigureAwait(false))?.Contains(@"""invalid_client""") == true;
		}

		public static async Task<OAuth2Token> GetTokenRefreshAsync(HttpClient http, OAuth2Config config, string refreshToken)
		{
			// A null or empty refresh token throws before any request is made.
			if (string.IsNullOrEmpty(refreshToken))
				throw new ArgumentNullException(nameof(refreshToken));

			var form = new Dictionary<string, string>
			{
				[OAuth2Constants.GrantType] = OAuth2Constants.GrantTypeRefreshToken,
				[OAuth2Constants.RefreshToken] = refreshToken
			};

			var result = await GetTokenAsync(http, config, form);
			// When the reply omits refresh_token, the token just used is kept in the result so
			// later refreshes still have one.
			if (result != null
				&& string.IsNullOrEmpty(result.RefreshToken))
			{
				result.RefreshToken = refreshToken;
			}

			return result;
		}

		public static Task<OAuth2Token> GetTokenAuthorizationCodeAsync(HttpClient http, OAuth2Config config, string redirectUri, string code)
		{
			if (string.IsNullOrEmpty(code))
				throw new ArgumentNullException(nameof(code));

			var form = new Dictionary<string, string>();
			form[OAuth2Constants.GrantType] = OAuth2Constants.GrantTypeAuthorizationCode;
			form[OAuth2Constants.RedirectUri] = redirectUri;
			form[OAuth2Constants.Code] = code;

			return GetTokenAsync(http, config, form);
		}

		public static Task<OAuth2Token> GetTokenPasswordAsync(HttpClient http, OAuth2Config config, string username, string password)
		{
			if (string.IsNullOrEmpty(username))
				throw new ArgumentNullException(nameof(username));
			if (string.IsNullOrEmpty(password))
				throw new ArgumentNullException(nameof(password));

			var form = new Dictionary<string, string>();
			form[OAuth2Constants.GrantType] = OAuth2Constants.GrantTypePassword;
			form[OAuth2Constants.Username] = username;
			form[OAuth2Constants.Password] = password;

			return GetTokenAsync(http, config, form);
		}

		private static async Task<OAuth2Token> GetTokenAsync(HttpClient http, OAuth2Config config, IDictionary<string, string> form)
		{
			// add constant params
			form[OAuth2Constants.ClientId] = config.ClientId;
			form[OAuth2Constants.ClientSecret] = config.ClientSecret;

			if (!string.IsNullOrEmpty(config.Scope))
				form["scope"] = config.Scope;

			// Combines as a relative URI: a base path "/api/" with "oauth2/token" gives
			// "/api/oauth2/token", but "/oauth2/token" with a leading slash replaces the base path
			// entirely.
			var uri = new Uri(config.ServerUri, config.AccessTokenUri);
			var request = new HttpRequestMessage(HttpMethod.Post, uri)
			{
				Content = new FormUrlEncodedContent(form)
			};
			request.AddRequestMessageHeaderAcceptJson();

			if (log.IsDebugEnabled)
			{
				log.Debug("GetTokenAsync requesting grant: " + form[OAuth2Constants.GrantType]);
			}

			var response = await http.SendAsync(request).ConfigureAwait(false);

			// Every 401 becomes an exception: invalid_client in the body selects the client
			// exception, and anything else the grant exception. A 400 throws only when its body
			// contains invalid_grant; other 400s fall through to the null return.
			if ((int)response.StatusCode == 401)
			{
				string reason = response.ReasonPhrase;
				if (await IsResponseInvalidAppClient(response))
				{
					throw new OAuth2InvalidClientException(reason);
				}
				else
				{
					throw new OAuth2InvalidGrantException(reason);
				}
			}
			else if ((int)response.StatusCode == 400 && await IsResponseInvalidGrant(response))
			{
				string reason = response.ReasonPhrase;
				throw new OAuth2InvalidGrantException(reason);
			}
			else if ((int)response.StatusCode != 200 || response.Content == null)
			{
				// Any other non-200 status, or a reply without content, is logged as a warning and
				// reported as null rather than thrown.
				log.Warn($"GetTokenAsync request failed: {response.StatusCode} {response.ReasonPhrase}");
				return null;
			}

			string responseContent = null;
			IDictionary<string, object> responseJson = null;
			try
			{
				responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				// If the reply parses but is not a JSON object, responseJson is null, and the
				// token_type check below fails and returns null.
				responseJson = JSON.Parse(responseContent) as IDictionary<string, object>;
			}
			catch (Exception e)
			{
				log.Error(e, "GetTokenAsync response is not JSON: " + responseContent.SubstringMax(1000));
				return null;
			}

			string tokenType = JsonConvertor.GetString(responseJson, OAuth2Constants.TokenType);
			// token_type must be Bearer in any letter case; a missing token_type counts as a
			// mismatch.
			if (!OAuth2Constants.TokenTypeBearer.Equals(tokenType, StringComparison.OrdinalIgnoreCase))
			{
				log.Error("GetTokenAsync unknown token_type: " + tokenType);
				return null;
			}

			string accessToken = JsonConvertor.GetString(responseJson, OAuth2Constants.AccessToken);
			if (string.IsNullOrEmpty(accessToken))
			{
				log.Error("GetTokenAsync no access_token returned.");
				return null;
			}

			// refresh_token is optional here and may be null; GetTokenRefreshAsync fills it in
			// from the previous token when it is absent.
			string refreshToken = JsonConvertor.GetString(responseJson, OAuth2Constants.RefreshToken);

			return new OAuth2Token
			{
				AccessToken = accessToken,
				RefreshToken = refreshToken,
			};
		}
	}

}
