namespace Sydenor.Backend.Route.Video
{
	// Progress of route video download
	public class RouteVideoDownloadProgress
	{
		public long DownloadedBytes;
		public long TotalBytes;

		// Downloaded fraction, in [0, 1]
		public double Value
		{
			get
			{
				// Guards against division by zero when the size is unknown. Example: 250 of 1000
				// bytes gives 0.25.
				if (this.TotalBytes <= 0)
				{
					return 0;
				}

				return (double)this.DownloadedBytes / this.TotalBytes;
			}
		}

		// Progress with nothing downloaded
		public static RouteVideoDownloadProgress None
		{
			get
			{
				// Returns a fresh instance on each call, so callers can change it without
				// affecting others.
				return new RouteVideoDownloadProgress
				{
					DownloadedBytes = 0,
					TotalBytes = 0
				};
			}
		}
	}
}
