using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity.AsyncState
{
    /// <summary>
    /// Polling of a server-side asynchronous job (e.g. an activity import) by its id: CheckRetry says when to ask
    /// for its state again, waiting twice as long after each try (2 s up to about 2 min).
    /// justStarted: the job was just started, so the first check waits too.
    /// </summary>
    public class ApiAsyncStateCheck : ExpRetryCheck
    {
        public string Id { get; }

        public ApiAsyncStateCheck(string id, bool justStarted) : base(1, 7, justStarted)
        {
            Id = id;
        }
    }
}
