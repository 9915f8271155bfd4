/*
 * An OAuth2Client that also carries a settable integer UserId and adds no other behaviour.
 */
using System.Net.Http;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Api
{
	public class SydenorOAuth2Client : OAuth2Client
	{
		public int UserId { get; set; }

		public SydenorOAuth2Client(HttpClient http, OAuth2Config config) : base(http, config) { }
	}
}
