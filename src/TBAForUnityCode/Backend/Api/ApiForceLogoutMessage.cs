namespace Sydenor.Backend.Api
{
	/// <summary>
	/// The server refused to refresh the user's token: the user must log in again.
	/// InvalidClient: the server does not accept this application (its version).
	/// </summary>
	public class ApiForceLogoutMessage
	{
		public readonly int UserId;
		public readonly bool InvalidClient;

		public ApiForceLogoutMessage(int userId, bool invalidClient)
		{
			UserId = userId;
			InvalidClient = invalidClient;
		}
	}
}
