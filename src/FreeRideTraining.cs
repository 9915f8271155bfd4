/*
 * Free-ride variant of the training for a single FreeRideRider. At most once per second of
 * training time, while running, it sends the rider's power resistance to the trainer's resistance
 * controller. It names the saved activity according to the activity type it was built with.
 */
using AiUnity.Common.InternalLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Timer = Sydenor.Backend.Training.Timer.TrainingTimer;

namespace Sydenor.Backend.Training
{
    public class FreeRideTraining : BaseTraining<FreeRideRider>
    {
        public string RouteName { get; set; }

        public FreeRideTraining(UserData userData, ActivityType activityType = ActivityType.Normal)
        {
            this.activityType = activityType;
            MainRider = new FreeRideRider(userData);
            MainRider.Id = MainRiderId;
        }

        /// <summary>
        /// The first target is sent once Time reaches 1 s, because lastSetPowerTrainingTime starts
        /// at 0. For example, with the last set at 4.2 s, nothing is sent at 5.1 s and the next set
        /// happens at 5.3 s.
        /// </summary>
        protected override void UpdateResistance()
        {
            if (!IsRunning)
                return;

            if (Time - lastSetPowerTrainingTime >= MinSetResistanceInterval)
            {
                // The power is truncated to int, and nothing is sent when the device set has no
                // resistance controller.
                bikeManager.DeviceSet.ResistanceController?.SetTargetPower((int)MainRider.PowerResistance);
                lastSetPowerTrainingTime = Time;
            }
        }

        public override ActivityData CreateActivity()
        {
            ActivityData activity = base.CreateActivity();
            activity.Name = GetActivityName();
            return activity;
        }

        /// <summary>
        /// Warm-up and cool-down names append RouteName, which stays null unless set. Types not
        /// listed here give a null name.
        /// </summary>
        private string GetActivityName()
        {
            switch (activityType)
            {
                case ActivityType.Normal:
                    return "Free Ride";
                case ActivityType.Warmup:
                    return "Warm Up - "+RouteName;
                case ActivityType.Cooldown:
                    return "Cool Down - "+RouteName;
                default:
                    return null;
            }
        }

        private double lastSetPowerTrainingTime;

        private ActivityType activityType;
    }
}
