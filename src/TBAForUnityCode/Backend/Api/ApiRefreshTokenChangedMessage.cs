namespace Sydenor.Backend.Api
{
	/// <summary>
	/// The server gave the user a new refresh token (the remembered one must be replaced).
	/// </summary>
	public class ApiRefreshTokenChangedMessage
	{
		public readonly int UserId;
		public readonly string RefreshToken;

		public ApiRefreshTokenChangedMessage(int userId, string refreshToken)
		{
			UserId = userId;
			RefreshToken = refreshToken;
		}
	}
}
