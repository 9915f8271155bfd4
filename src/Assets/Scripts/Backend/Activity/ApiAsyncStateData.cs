namespace Sydenor.Backend.Activity.AsyncState
{
    /// <summary>
    /// The state of a server-side asynchronous job. A job is completed once it succeeded, failed or was canceled;
    /// StateDetail tells why it failed, ActivityId is the activity an import made.
    /// </summary>
    public class ApiAsyncStateData
    {
        public string Id;
        public ApiAsyncState State;
        public string StateDetail;
        public int ActivityId;

        public bool Completed =>
            State == ApiAsyncState.Succeeded || State == ApiAsyncState.Failed || State == ApiAsyncState.Canceled;
    }
}
