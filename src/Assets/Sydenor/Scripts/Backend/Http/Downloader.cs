/*
 * Lists the outcomes a download can end with: a fresh download, an unmodified resource,
 * cancellation, an HTTP error or an IO error.
 */
namespace Sydenor.Backend.Http
{
    public enum DownloaderResultStatus
    {
        Downloaded,
        NotModified,
        Cancelled,
        HttpError,
        IOError
    }
}
