using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Api
{
	/// <summary>
	/// Base of the calls that get the user's OAuth2 token: the token is kept by the ApiManager's client.
	/// A refused grant or client throws OAuth2InvalidGrantException or OAuth2InvalidClientException,
	/// no answer ApiNetworkException, an answer with no token ApiErrorException.
	/// </summary>
	public abstract class ApiGetToken
	{
		protected abstract Task<OAuth2Token> GetTokenAsync(OAuth2Client client);

		public async Task<OAuth2Token> SendAsync()
		{
			var api = IoC.Get<ApiManager>();
			OAuth2Token token;
			try
			{
				token = await GetTokenAsync(api.Client).ConfigureAwait(false);
			}
			catch (HttpRequestException e)
			{
				throw new ApiNetworkException(e.Message, e);
			}
			catch (TaskCanceledException e)
			{
				throw new ApiNetworkException("Request timed out.", e);
			}
			if (token == null)
			{
				throw new ApiErrorException(HttpStatusCode.BadRequest, null, "No token received.");
			}
			return token;
		}
	}

	/// <summary>
	/// The token of the user's e-mail (or username) and password.
	/// </summary>
	public class ApiGetTokenPassword : ApiGetToken
	{
		private readonly string username;
		private readonly string password;

		public ApiGetTokenPassword(string username, string password)
		{
			this.username = username;
			this.password = password;
		}

		protected override Task<OAuth2Token> GetTokenAsync(OAuth2Client client)
		{
			return client.GetTokenPasswordAsync(username, password);
		}
	}

	/// <summary>
	/// The token of the authorization code the browser login brought to the redirect URI.
	/// </summary>
	public class ApiGetTokenAuthorizationCode : ApiGetToken
	{
		private readonly string redirectUri;
		private readonly string code;

		public ApiGetTokenAuthorizationCode(string redirectUri, string code)
		{
			this.redirectUri = redirectUri;
			this.code = code;
		}

		protected override Task<OAuth2Token> GetTokenAsync(OAuth2Client client)
		{
			return client.GetTokenAuthorizationCodeAsync(redirectUri, code);
		}
	}
}
