/*
 * Supplies the simulator's bike: default bike data whose device set comes from the simulator_bike
 * JSON resource, and saving does nothing.
 */
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.DeviceSet.Simulator
{
	public class SimulatorBikeDao : BaseDao, IBikeDao
	{
		private readonly int userId;

		public SimulatorBikeDao(int userId) : base(null) => this.userId = userId;

		public BikeData LoadBike()
		{
			var bike = BikeData.DefaultBikeData;
			bike.BikeDeviceSet = ResourceUtils.FromJsonResource<BikeDeviceSetData>("simulator_bike");
			return bike;
		}
		
		public void SaveBike(BikeData bike)
		{
			
		}
	}
}
