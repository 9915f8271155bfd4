/*
 * Defines the OAuth2 exception family. OAuth2Client throws the base type when there is no token.
 * OAuth2Operations throws the invalid-client subclass for a 401 whose body contains
 * invalid_client, and the invalid-grant subclass for other 401s or for a 400 whose body contains
 * invalid_grant. Catching OAuth2Exception covers all three.
 */
using System;

namespace Sydenor.Backend.Api.OAuth2
{
	public class OAuth2Exception : Exception
	{
		public OAuth2Exception() { }
		public OAuth2Exception(string message) : base(message) { }
		public OAuth2Exception(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Exception when token request return `invalid_client`.
	/// </summary>
	public class OAuth2InvalidClientException : OAuth2Exception
	{
		public OAuth2InvalidClientException() { }
		public OAuth2InvalidClientException(string message) : base(message) { }
		public OAuth2InvalidClientException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Exception when token request return `invalid_grant`.
	/// </summary>
	public class OAuth2InvalidGrantException : OAuth2Exception
	{
		public OAuth2InvalidGrantException() { }
		public OAuth2InvalidGrantException(string message) : base(message) { }
		public OAuth2InvalidGrantException(string message, Exception innerException) : base(message, innerException) { }
	}
}
