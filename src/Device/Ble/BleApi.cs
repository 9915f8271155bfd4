using System;

namespace Sydenor.Backend.Device.Ble.BleApi
{
    /// <summary>
    /// UUIDs of the Bluetooth LE services the device profiles know. Bluetooth SIG ones are the 16-bit assigned numbers
    /// on the base UUID 0000xxxx-0000-1000-8000-00805F9B34FB.
    /// </summary>
    public static class Services
    {
        public static readonly Guid Rsc = Uuid.Sig(0x1814);
        public static readonly Guid Battery = Uuid.Sig(0x180F);
        public static readonly Guid DeviceInfo = Uuid.Sig(0x180A);
        public static readonly Guid HeartRate = Uuid.Sig(0x180D);
        public static readonly Guid Csc = Uuid.Sig(0x1816);
        public static readonly Guid CyclingPower = Uuid.Sig(0x1818);
        public static readonly Guid FitnessMachine = Uuid.Sig(0x1826);

        // Tacx FE-C over BLE (ANT+ FE-C pages written to FEC3 and notified on FEC2)
        public static readonly Guid TacxFec = new Guid("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E");

        // Wahoo's own services, numbered on Wahoo's base as their names say
        public static readonly Guid Wahoo3 = Uuid.Wahoo(0xEE03);
        public static readonly Guid Wahoo6 = Uuid.Wahoo(0xEE06);
        public static readonly Guid WahooB = Uuid.Wahoo(0xEE0B);

        // Nordic's legacy DFU service, seen on the CABLE adapters
        public static readonly Guid Cable1530 = new Guid("00001530-1212-EFDE-1523-785FEABCD123");

        // Vendor services whose UUID is not known here: Guid.Empty, which matches no device
        public static readonly Guid CycleOps = Guid.Empty;
        public static readonly Guid EliteTrainers = Guid.Empty;
        public static readonly Guid GymConnect = Guid.Empty;
        public static readonly Guid GemFwUpdate = Guid.Empty;
        public static readonly Guid Cable1 = Guid.Empty;
    }

    /// <summary>
    /// UUIDs of the Bluetooth LE characteristics the device profiles read, write or subscribe.
    /// </summary>
    public static class Characteristics
    {
        // Heart Rate
        public static readonly Guid Hrm = Uuid.Sig(0x2A37);
        public static readonly Guid BodySensorLocation = Uuid.Sig(0x2A38);

        // Cycling Speed and Cadence
        public static readonly Guid ScControlPoint = Uuid.Sig(0x2A55);
        public static readonly Guid CscMeasurement = Uuid.Sig(0x2A5B);
        public static readonly Guid CscFeature = Uuid.Sig(0x2A5C);
        public static readonly Guid SensorLocation = Uuid.Sig(0x2A5D);

        // Cycling Power
        public static readonly Guid CyclingPowerMeasurement = Uuid.Sig(0x2A63);
        public static readonly Guid CyclingPowerVector = Uuid.Sig(0x2A64);
        public static readonly Guid CyclingPowerFeature = Uuid.Sig(0x2A65);
        public static readonly Guid CyclingPowerControlPoint = Uuid.Sig(0x2A66);

        // Fitness Machine
        public static readonly Guid FitnessMachineFeature = Uuid.Sig(0x2ACC);
        public static readonly Guid IndoorBikeData = Uuid.Sig(0x2AD2);
        public static readonly Guid FitnessMachineTrainingStatus = Uuid.Sig(0x2AD3);
        public static readonly Guid FitnessMachineSupportedResistanceLevelRange = Uuid.Sig(0x2AD6);
        public static readonly Guid FitnessMachineSupportedPowerRange = Uuid.Sig(0x2AD8);
        public static readonly Guid FitnessMachineControlPoint = Uuid.Sig(0x2AD9);
        public static readonly Guid FitnessMachineStatus = Uuid.Sig(0x2ADA);

        // Battery and Device Information
        public static readonly Guid BatteryLevel = Uuid.Sig(0x2A19);
        public static readonly Guid ModelNumber = Uuid.Sig(0x2A24);
        public static readonly Guid SerialNumber = Uuid.Sig(0x2A25);
        public static readonly Guid FirmwareRevision = Uuid.Sig(0x2A26);
        public static readonly Guid HardwareRevision = Uuid.Sig(0x2A27);
        public static readonly Guid SoftwareRevision = Uuid.Sig(0x2A28);
        public static readonly Guid ManufactureNameString = Uuid.Sig(0x2A29);
        public static readonly Guid PnPId = Uuid.Sig(0x2A50);

        // Tacx FE-C over BLE
        public static readonly Guid TacxFecRead = new Guid("6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid TacxFecWrite = new Guid("6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E");

        // Wahoo: trainer control point in the Cycling Power service, and the others numbered as their names say
        public static readonly Guid WahooControlPoint = Uuid.Wahoo(0xE005);
        public static readonly Guid WahooA = Uuid.Wahoo(0xE00A);
        public static readonly Guid Wahoo23 = Uuid.Wahoo(0xE023);
        public static readonly Guid Wahoo37 = Uuid.Wahoo(0xE037);

        // Vendor characteristics whose UUID is not known here: Guid.Empty, which matches no device
        public static readonly Guid CycleOpsControlPoint = Guid.Empty;
        public static readonly Guid CycleOpsFtmsSystemWeight = Guid.Empty;
        public static readonly Guid EliteBreak = Guid.Empty;
        public static readonly Guid EliteSystemWeight = Guid.Empty;
        public static readonly Guid EliteOutOfRange = Guid.Empty;
        public static readonly Guid EliteTrainerCapabilities = Guid.Empty;
        public static readonly Guid GemFwUpdate = Guid.Empty;
        public static readonly Guid GemFwUpdate4 = Guid.Empty;
        public static readonly Guid WahooFitnessType = Guid.Empty;
        public static readonly Guid WahooFitnessState = Guid.Empty;
        public static readonly Guid WahooFitnessStateName = Guid.Empty;
        public static readonly Guid WahooFitnessMeasurement = Guid.Empty;
        public static readonly Guid WahooFitnessWorkoutProgramName = Guid.Empty;
        public static readonly Guid WahooFitnessSensorMeasurementInput = Guid.Empty;
    }

    /// <summary>
    /// The simulator's own service ids (SimulatorDeviceAdapter): one per simulated measure, distinct from any real service.
    /// </summary>
    public static class Simulators
    {
        public static readonly Guid Power = Uuid.Simulator(1);
        public static readonly Guid Speed = Uuid.Simulator(2);
        public static readonly Guid Cadence = Uuid.Simulator(3);
        public static readonly Guid HeartRate = Uuid.Simulator(4);
    }

    internal static class Uuid
    {
        // 0000xxxx-0000-1000-8000-00805F9B34FB
        public static Guid Sig(ushort number) =>
            new Guid(number, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);

        // A026xxxx-0A7D-4AB3-97FA-F1500F9FEB8B
        public static Guid Wahoo(ushort number) =>
            new Guid(0xA0260000u | number, 0x0A7D, 0x4AB3, 0x97, 0xFA, 0xF1, 0x50, 0x0F, 0x9F, 0xEB, 0x8B);

        // 5359xxxx-0000-4000-8000-53494D554C41 ("SY", "SIMULA"): no device has these
        public static Guid Simulator(ushort number) =>
            new Guid(0x53590000u | number, 0x0000, 0x4000, 0x80, 0x00, 0x53, 0x49, 0x4D, 0x55, 0x4C, 0x41);
    }
}
