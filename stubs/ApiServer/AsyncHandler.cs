// Stand-in of the app's REST API: /async/state (GET id), the state of one of the user's asynchronous jobs (an
// activity import).
namespace ApiServer
{
    public sealed class AsyncHandler : IHandler
    {
        readonly Workouts workouts;

        public AsyncHandler(Workouts workouts) => this.workouts = workouts;

        public Answer Handle(Request r)
        {
            if (r.Path != "/async/state" || r.Method != "GET") return Answer.NotFound(r);
            if (r.UserId <= 0) return Answer.Unauthorized(r);
            return Answer.Json(workouts.GetState(r.UserId, r["id"]));
        }
    }
}
