/*
 * Outcome of one download. It is built only through the factory methods, which set Status and, for
 * errors, ErrorText.
 */
namespace Sydenor.Backend.Http {

  public class DownloaderResult {
    public DownloaderResultStatus Status { get; private set; }
    /// <summary>
    /// NotModified and Downloaded both count as success; only the two error statuses make this
    /// true.
    /// </summary>
    public bool IsError => Status == DownloaderResultStatus.HttpError || Status == DownloaderResultStatus.IOError;
    public bool IsCancelled => Status == DownloaderResultStatus.Cancelled;
    /// <summary>
    /// Null unless the result was created by CreateError.
    /// </summary>
    public string ErrorText { get; private set; }


    public static DownloaderResult CreateError(DownloaderResultStatus status, string errorText) {
      return new DownloaderResult {
        Status = status,
        ErrorText = errorText,
      };
    }


    public static DownloaderResult CreateCached() {
      return new DownloaderResult {
        Status = DownloaderResultStatus.NotModified,
      };
    }


    public static DownloaderResult CreateDownloaded() {
      return new DownloaderResult { 
        Status = DownloaderResultStatus.Downloaded,
      };
    }


    public static DownloaderResult CreateCancelled() {
      return new DownloaderResult {
        Status = DownloaderResultStatus.Cancelled,
      };
    }
  }

}
