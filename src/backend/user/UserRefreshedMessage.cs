/*
 * Message published after a server fetch that saved either the server's user or the newer local
 * one.
 */
namespace Sydenor.Backend.User {

	public class UserRefreshedMessage {
		public readonly UserData User;

		public UserRefreshedMessage(UserData user) {
			this.User = user;
		}
	}
}
