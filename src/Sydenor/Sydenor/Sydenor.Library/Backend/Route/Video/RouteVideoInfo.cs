namespace Sydenor.Backend.Route.Video
{
	// Information about stored route video
	public class RouteVideoInfo
	{
		/// <summary>
		/// Saved through RouteVideoDao when a download starts and reloaded in Init.
		/// </summary>
		public int RouteId;
		public string Name;
		public long Size;
		public int Quality;
		public bool OpticalFlow;
		public string Url;
	}
}
