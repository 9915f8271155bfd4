using System;

namespace Sydenor.Backend.Api.OAuth2
{
	/// <summary>
	/// AccessTokenUri is resolved against ServerUri by Uri rules, so without a trailing slash the
	/// last path segment is replaced.
	/// </summary>
	public class OAuth2Config
	{
		/// <summary>
		/// Server URI. We will concat combine with AccessTokenUri
		/// </summary>
		public Uri ServerUri;
		/// <summary>
		/// Uri relative path to get access token
		/// </summary>
		public string AccessTokenUri;
		/// <summary>
		/// OAuth2 client id
		/// </summary>
		public string ClientId;
		/// <summary>
		/// OAuth2 client secret
		/// </summary>
		public string ClientSecret;
		/// <summary>
		/// Optional scope
		/// </summary>
		public string Scope;
	}
}
