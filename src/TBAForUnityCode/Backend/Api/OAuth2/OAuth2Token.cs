/*
 * Holds an access and refresh token pair; each token counts as valid simply when its string is
 * non-empty.
 */
namespace Sydenor.Backend.Api.OAuth2
{
	public class OAuth2Token
	{
		public string AccessToken;
		public string RefreshToken;

		public bool IsAccessTokenValid()
		{
			return !string.IsNullOrEmpty(AccessToken);
		}

		public bool IsRefreshTokenValid()
		{
			return !string.IsNullOrEmpty(RefreshToken);
		}
	}
}
