/*
 * Tracks a route video download, including its pausing and cancelling steps.
 */
namespace Sydenor.Backend.Route.Video
{
    public enum RouteVideoDownloadStatus
    {
        None,
        Running,
        Pausing,
        Paused,
        Cancelling,
        Cancelled,
        Failed,
        Done
    }
}
