using Caliburn.Micro;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Sydenor.Backend.Route.Video
{
	// Download route video files async and store them in data directory
	public class RouteVideoManager : IDisposable
	{
		#region Fields and properties

		// Logger for this class
		private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

		// Information about video download status
		private class VideoDownloadData
		{
			public RouteVideoInfo Info;
			public DownloaderResult Result;
			public bool Paused;

			public Thread DownloadThread;
			public DownloaderToFile Downloader;
			public CancellationTokenSource CancellationTokenSource;
		}

		private const string VideoExtension = ".mp4";
		private const string TempExtension = ".part";

		private readonly RouteVideoDao dao;

		// Download data of all known video files
		// Contains both completed downloads and ongoing ones
		private Dictionary<int, VideoDownloadData> videoData = new Dictionary<int, VideoDownloadData>();

		// Event invoked when video is downloaded fully
		public event Action<int> DownloadCompleted = _ => { };

		#endregion

		#region Public methods

		// Constructor
		public RouteVideoManager()
		{
			this.dao = new RouteVideoDao();
		}

		// Initialize manager from data directory
		public void Init()
		{
			if (log.IsDebugEnabled)
			{
				string path = Path.Combine(AppConfig.DataDir, this.dao.GetVideosDirKey());
				log.Debug(string.Format("Route videos path: {0}", path));
			}

			// Every stored entry ends up in one of three states: finished, paused for resume, or
			// removed from storage.
			var videoInfos = this.dao.LoadAll();
			foreach (var videoInfo in videoInfos)
			{
				// A final video file wins over a temp file, so a finished entry is never reported
				// as paused.
				if (this.ContainsVideoFile(videoInfo.RouteId))
				{
					// Video downloaded fully
					var data = new VideoDownloadData
					{
						Info = videoInfo,
						Result = DownloaderResult.CreateDownloaded()
					};

					this.videoData.Add(videoInfo.RouteId, data);
				}
				else if (this.ContainsTempVideoFile(videoInfo.RouteId))
				{
					// The threshold is 1024 × 1024 = 1,048,576 bytes. A smaller temp file drops
					// the stored entry instead of offering resume.
					if (GetVideoTempFileSize(videoInfo.RouteId) < 1024L * 1024L)
					{
						// If there is a temp file less than one MB large, assume it is an incomplete one created due to app resetting while a download was ongoing
						this.dao.Delete(videoInfo.RouteId);
					}
					else
					{
						// Temp video file, thus download was not completed
						var data = new VideoDownloadData
						{
							Info = videoInfo,
							Result = DownloaderResult.CreateCancelled(),
							Paused = true
						};
						// No thread or token source is set here, so the status reads Paused and
						// cancel requests are ignored until a resume.
						this.videoData.Add(videoInfo.RouteId, data);
					}
				}
				else
				{
					// Neither file exists, so only the stored info is removed.
					this.dao.Delete(videoInfo.RouteId);
				}
			}
		}

		// Get all infos about stored videos
		public IReadOnlyList<RouteVideoInfo> GetVideoInfos()
		{
			var infos = new List<RouteVideoInfo>();

			foreach (var kvp in this.videoData)
			{
				infos.Add(kvp.Value.Info);
			}

			return infos;
		}

		// Get one video details
		public RouteVideoInfo GetVideoInfo(int routeId)
		{
			if (this.videoData.TryGetValue(routeId, out VideoDownloadData data))
			{
				return data.Info;
			}

			return null;
		}

		// Delete existing video from storage
		public bool DeleteVideo(int routeId)
		{
			VideoDownloadData data = this.GetVideoDownloadData(routeId);
			// An alive thread also covers the Pausing and Cancelling states, because the thread
			// runs until the downloader returns.
			if (data?.DownloadThread != null && data.DownloadThread.IsAlive)
			{
				// Video is being downloaded, do not allow deleting it
				return false;
			}

			// Unknown route ids reach this point as well and still report success.
			this.videoData.Remove(routeId);
			this.dao.Delete(routeId);
			return true;
		}

		// Start downloading new video file asynchronously
		public bool StartVideoDownloadAsync(int routeId, RouteVideoData routeVideoData, string name)
		{
			RouteVideoInfo videoInfo = this.GetVideoInfo(routeId);
			// Any existing entry blocks a new start, including paused, failed and cancelled ones.
			// Paused and failed entries go through ResumeVideoDownloadAsync; cancelled ones must
			// be deleted first.
			if (videoInfo != null)
			{
				// Video already downloaded
				return false;
			}

			videoInfo = this.CreateVideoInfo(routeId, routeVideoData, name);
			// Saved before the download starts so Init can find the entry after a restart
			// mid-download.
			this.dao.Save(videoInfo);

			this.StartVideoDownloadAsync(videoInfo);
			return true;
		}

		// Resume downloading of existing video file asynchronously
		public bool ResumeVideoDownloadAsync(int routeId)
		{
			if (!CanResumeVideoDownload(routeId))
			{
				return false;
			}

			RouteVideoInfo videoInfo = this.GetVideoInfo(routeId);
			// The temp file size is the resume offset. Example: a 300 MB partial file resumes from
			// byte 314,572,800.
			long from = this.GetVideoDownloadedBytes(routeId);
			this.StartVideoDownloadAsync(videoInfo, from);
			return true;
		}

		// Cancel downloading of existing video file async and preserve the file for resuming later
		public void PauseVideoDownload(int routeId)
		{
			this.CancelVideoDownload(routeId, true);
		}

		// Cancel downloading of all in-progress videos asynchronously and preserve the files for resuming later
		// Return list of route ids of videos that were paused
		public List<int> PauseAllVideoDownloads()
		{
			var result = new List<int>();

			// Pausing changes only entry fields, not the dictionary, so enumerating Keys here
			// stays valid.
			foreach (int routeId in this.videoData.Keys)
			{
				if (this.GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
				{
					this.PauseVideoDownload(routeId);
					result.Add(routeId);
				}
			}

			return result;
		}

		// Cancel downloading of existing video file async and discard the file
		public void CancelVideoDownload(int routeId)
		{
			this.CancelVideoDownload(routeId, false);
		}

		// Helper function to start video download thread
		private void StartVideoDownloadAsync(RouteVideoInfo videoInfo, long from = 0)
		{
			string path = this.GetVideoFilePath(videoInfo.RouteId);
			FilesystemUtils.EnsureDirsForFile(path);

			// Remove data for previous download, if any
			this.videoData.Remove(videoInfo.RouteId);

			// Add entry for newly created download
			VideoDownloadData data = new VideoDownloadData();
			this.videoData.Add(videoInfo.RouteId, data);

			data.Info = videoInfo;
			data.Paused = false;
			data.Downloader = new DownloaderToFile(videoInfo.Url, path);
			// The temp file is kept by default so an interrupted download can resume;
			// CancelVideoDownload overwrites this flag.
			data.Downloader.KeepTempFile = true;
			data.CancellationTokenSource = new CancellationTokenSource();

			data.DownloadThread = new Thread(() =>
			{
				// Result is assigned on the download thread before it ends, so status checks that
				// find the thread dead can read it.
				data.Result = data.Downloader.DownloadSync(from, data.CancellationTokenSource.Token);

				// Run async so the handling of the event we are raising is executed
				// in the main UI thread
				Execute.BeginOnUIThread(() =>
				{
					// Raised for every outcome, including failure, pause and cancel, so handlers
					// should check GetVideoDownloadStatus.
					this.DownloadCompleted(videoInfo.RouteId);
				});
			});

			data.DownloadThread.Start();
		}

		// Flag if download for existing video file can be resumed
		private bool CanResumeVideoDownload(int routeId)
		{
			var status = this.GetVideoDownloadStatus(routeId);
			switch (status)
			{
				case RouteVideoDownloadStatus.Paused:
				case RouteVideoDownloadStatus.Failed:
					// Resume needs a temp file to continue from; Cancelled and Done never qualify.
					return ContainsTempVideoFile(routeId);

				default:
					return false;
			}
		}

		// Helper function to cancel (or pause) video download
		private void CancelVideoDownload(int routeId, bool pause)
		{
			VideoDownloadData data = this.GetVideoDownloadData(routeId);
			if (data == null)
			{
				return;
			}

			// Entries restored by Init have no token source. An already cancelled download keeps
			// its first pause-or-cancel choice.
			if (data.CancellationTokenSource == null || data.CancellationTokenSource.IsCancellationRequested)
			{
				return;
			}

			data.Paused = pause;
			// Set before Cancel so the downloader has the final choice in place when it reacts to
			// the token.
			data.Downloader.KeepTempFile = pause;
			data.CancellationTokenSource.Cancel();
		}

		// Get the status of video file download
		public RouteVideoDownloadStatus GetVideoDownloadStatus(int routeId)
		{
			VideoDownloadData data = this.GetVideoDownloadData(routeId);
			if (data == null)
			{
				return RouteVideoDownloadStatus.None;
			}

			// Thread liveness is checked first because Result is only assigned when the thread
			// finishes.
			if (data.DownloadThread != null && data.DownloadThread.IsAlive)
			{
				// Paused was set before cancelling, which is what tells pausing apart from
				// cancelling.
				if (data.CancellationTokenSource.IsCancellationRequested)
				{
					// Download is still active, but cancellation requested
					return data.Paused ? RouteVideoDownloadStatus.Pausing : RouteVideoDownloadStatus.Cancelling;
				}

				return RouteVideoDownloadStatus.Running;
			}

			// NotModified also counts as finished.
			if (data.Result.Status == DownloaderResultStatus.Downloaded || data.Result.Status == DownloaderResultStatus.NotModified)
			{
				return RouteVideoDownloadStatus.Done;
			}

			if (data.Result.IsCancelled)
			{
				return data.Paused ? RouteVideoDownloadStatus.Paused : RouteVideoDownloadStatus.Cancelled;
			}

			// If none of the above, consider the download as failed
			return RouteVideoDownloadStatus.Failed;
		}

		// Get the progress of video file download
		public RouteVideoDownloadProgress GetVideoDownloadProgress(int routeId)
		{
			RouteVideoInfo videoInfo = this.GetVideoInfo(routeId);
			if (videoInfo == null)
			{
				// An unknown route gives 0 of 0 bytes, so Value reports 0.
				return new RouteVideoDownloadProgress();
			}

			return new RouteVideoDownloadProgress
			{
				DownloadedBytes = this.GetVideoDownloadedBytes(routeId),
				TotalBytes = videoInfo.Size
			};
		}

		// Get the amount in bytes of free space in storage that can be used for downloading the videos
		// Returns -1 on error
		public long GetFreeSpaceForVideoDownload()
		{
			// The -1 from FilesystemUtils is passed on unchanged as the error value.
			long freeBytes = FilesystemUtils.GetFreeSpace();
			if (freeBytes == -1)
			{
				// Error reading free space, return error
				return -1;
			}

			// Calculate the total space which will be occupied when all downloads are finished,
			// and subtract that from the current amount of free space
			// We assume that only video files are downloaded, and no other files from the app
			foreach (int routeId in this.videoData.Keys)
			{
				// Example: 10 GB free and a 2 GB video with 0.5 GB downloaded leaves 8.5 GB.
				// Finished videos subtract 0, since their downloaded bytes equal Size.
				long bytes = this.GetVideoInfo(routeId).Size - this.GetVideoDownloadedBytes(routeId);
				freeBytes -= bytes;
			}

			return freeBytes;
		}

		// Check if a file exists for the specified route video
		public bool ContainsVideoFile(int routeId)
		{
			string path = GetVideoFilePath(routeId);
			return File.Exists(path);
		}

		// Get full file path to video file for a specified route
		public string GetVideoFilePath(int routeId)
		{
			string dirKey = dao.GetVideoDirKey(routeId);
			// Yields <DataDir>/<dirKey>/video.mp4; the temp file appends ".part", giving
			// video.mp4.part.
			return Path.Combine(AppConfig.DataDir, dirKey, "video" + VideoExtension);
		}

		// Check if a temp file exists for the specified route video
		private bool ContainsTempVideoFile(int routeId)
		{
			string path = GetVideoTmpFilePath(routeId);
			return File.Exists(path);
		}

		// Get full file path to temp video file for a specified route
		private string GetVideoTmpFilePath(int routeId)
		{
			return GetVideoFilePath(routeId) + TempExtension;
		}

		// Get download data for the specified video, or null if none
		private VideoDownloadData GetVideoDownloadData(int routeId)
		{
			if (this.videoData.TryGetValue(routeId, out VideoDownloadData data))
			{
				return data;
			}

			return null;
		}

		// Get the number of bytes downloaded for the specified video
		private long GetVideoDownloadedBytes(int routeId)
		{
			RouteVideoInfo videoInfo = this.GetVideoInfo(routeId);
			if (videoInfo == null)
			{
				return 0;
			}

			// Done is checked first because the temp file is gone by then and would report 0.
			if (this.GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Done)
			{
				// When downloaded, temp file is renamed to original file and thus it no longer exists
				// Return the entire file size
				return videoInfo.Size;
			}

			// If the file exists, use it to get currently downloaded amount of bytes
			// That file might not exist if the video wasn't downloaded yet or if the download
			// was completed in the meantime
			return GetVideoTempFileSize(routeId);
		}

		// Get the current size of the video temp file
		private long GetVideoTempFileSize(int routeId)
		{
			var file = new FileInfo(GetVideoTmpFilePath(routeId));
			if (!file.Exists)
			{
				// If the file doesn't exist, it means that the video is either downloaded
				// or has not yet started being downloaded
				return 0;
			}

			return file.Length;
		}

		// Create RouteVideoInfo object from specified parameters
		private RouteVideoInfo CreateVideoInfo(int routeId, RouteVideoData routeVideoData, string name)
		{
			return new RouteVideoInfo
			{
				RouteId = routeId,
				Url = routeVideoData.Url,
				Name = name,
				Size = routeVideoData.Size,
				Quality = routeVideoData.Quality,
				OpticalFlow = routeVideoData.IsOFlow
			};
		}

		// Pause all running downloads
		public void Dispose()
		{
			// Pausing keeps the temp files so these downloads can be resumed on a later run.
			foreach (int routeId in this.videoData.Keys)
			{
				if (this.GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
				{
					this.PauseVideoDownload(routeId);
				}
			}
		}
		#endregion
	}
}
