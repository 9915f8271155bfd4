using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders {
    public class FreeRideRider : RealRider {
        public const double DefaultPowerResistance = 100.0;

        public double PowerResistance { get; set; } = DefaultPowerResistance;

        public FreeRideRider(UserData userData) : base(userData) {
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime) {
        }
    }
}
