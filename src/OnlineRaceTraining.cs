/*
 * Route training joined to a scheduled online race. It measures time on the race's shared clock
 * using server time from the online race manager. Start is refused until that clock is
 * synchronized. The start time, the rider's route distance and the race id in saved activities all
 * come from the race data.
 */
using AiUnity.Common.InternalLog;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using System.Linq;
using System.Threading;
using Timer = Sydenor.Backend.Training.Timer.TrainingTimer;

namespace Sydenor.Backend.Training
{
    public class OnlineRaceTraining : RouteTraining
    {
        public OnlineRaceData OnlineRace { get; private set; }

        /// <summary>
        /// Seconds since the race start on the race clock: the offset of this session's start plus
        /// elapsed Time. For example, starting 5 s after the race start with Time 60 gives 65. It
        /// is 0 before Start.
        /// </summary>
        public double OnlineRaceTime
        {
            get
            {
                if (IsPrepared)
                    return 0;

                return (StartTimeUtc - OnlineRace.StartTimeUtc).TotalSeconds + Time;
            }
        }

        /// <summary>
        /// Read from server time, so it is negative while the race has not yet started.
        /// </summary>
        public double TimeFromStart
        {
            get { return (onlineRaceManager.ServerTimeUtc - OnlineRace.StartTimeUtc).TotalSeconds; }
        }

        public OnlineRaceTraining(RouteDetailData routeData, UserData userData, OnlineRaceData onlineRaceData)
            : base(routeData, userData, true)
        {
            this.onlineRaceManager = IoC.Get<IOnlineRaceManager>();
            this.OnlineRace = onlineRaceData;
            // Uses the distance from this user's racer entry; First throws if the user is not
            // among the racers.
            this.MainRider.RouteDistance = onlineRaceData.Racers.First(x => x.UserId == this.MainRider.UserId).Distance;
        }

        public override bool Start()
        {
            if (!onlineRaceManager.ServerTimeSynchronized)
            {
                log.Error("Cannot start training without NTP sync");
                return false;
            }
            bool result = base.Start();
            if (result)
            {
                // Replaces the local clock start set by the base with server time, so it can be
                // compared with OnlineRace.StartTimeUtc.
                StartTimeUtc = onlineRaceManager.ServerTimeUtc;
            }
            return result;
        }

        public override ActivityData CreateActivity()
        {
            ActivityData activity = base.CreateActivity();
            activity.OnlineRaceId = this.OnlineRace.Id;
            return activity;
        }

        private IOnlineRaceManager onlineRaceManager;

        private static readonly AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();
    }
}
