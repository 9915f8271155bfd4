/*
 * Declares the shared types the backend's activity, challenge, device and bike-storage parts
 * exchange: enums, flag sets, delegates and interfaces, with no method bodies of their own. Device
 * commands are named by CommandType bit flags: IDeviceCommandProcessor answers SupportsCommands
 * for such a value and takes a Command through SendCommand, and outcomes can be delivered as a
 * CommandAction carrying a response status and an untyped payload. The Bluetooth interface reports
 * results through callbacks, and each callback hands out the object the next call takes: a
 * BlePeripheralInfo feeds DiscoverServices, the BleServiceInfo values it yields feed
 * DiscoverCharacteristic, and the BleCharacteristicInfo values from that feed the read, write and
 * subscribe calls. Most enums give members explicit numbers, so renumbering a member changes its
 * meaning wherever the number is stored or exchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Activity {
	/// <summary>
	/// Each training type is pinned to an explicit number from 0 to 4; a field never assigned reads
	/// as FreeRide because its value is 0.
	/// </summary>
	public enum ActivityTrainingType {
		FreeRide = 0,
		Route = 1,
		Workout = 2,
		FTPTest = 3,
		OnlineRace = 4,
	}

	/// <summary>
	/// Normal is 0, so an ActivityType field that was never set reads as Normal, not as a warmup or
	/// cooldown.
	/// </summary>
	public enum ActivityType {
		Normal = 0,
		Warmup = 1,
		Cooldown = 2,
	}
}

namespace Sydenor.Backend.Activity {
	/// <summary>
	/// Numbering starts at 1, so default(ActivityImportState), which is 0, matches no named member;
	/// a test such as state == Importing is false for a zeroed value.
	/// </summary>
	public enum ActivityImportState {
		Importing = 1,
		Success = 2,
		Error = 3,
	}
}

namespace Sydenor.Backend.Activity {
	/// <summary>
	/// Extends IRefreshable, so a manager can be handed to whatever consumes that interface.
	/// GetActivityFromApi is the only asynchronous member and returns an ActivityApiData for an
	/// integer id, a different type from the ActivityData the other members take or return.
	/// </summary>
	public interface IActivityManager : Refreshing.IRefreshable {
		void Init();

		IReadOnlyList<ActivityData> GetAllNotImported();

		void Save( ActivityData activity );

		void StartImport( ActivityData activity );

		void DeleteActivity( ActivityData activity );

		Task<ActivityApiData> GetActivityFromApi( int id );
	}
}

namespace Sydenor.Backend.Activity.AsyncState {
	/// <summary>
	/// The numbers do not follow a run order: Pending is 5 and Running 4, both above the finished
	/// Succeeded at 3, so a range comparison on the values does not separate finished from
	/// unfinished states; compare by equality.
	/// </summary>
	public enum ApiAsyncState {
		None = 0,
		Canceled = 1,
		Failed = 2,
		Succeeded = 3,
		Running = 4,
		Pending = 5,
	}
}

namespace Sydenor.Backend.Challenge {
	/// <summary>
	/// Planned is 0, so a status that was never assigned reads as Planned.
	/// </summary>
	public enum ChallengeStatus {
		Planned = 0,
		Actual = 1,
		Finished = 2,
	}
}

namespace Sydenor.Backend.Challenge {
	/// <summary>
	/// GetChallenges returns a list synchronously, while GetFreshChallengesAsync returns one
	/// through a Task; Register takes a challenge id and returns a Task with no result, so a caller
	/// awaits it to observe any exception.
	/// </summary>
	public interface IChallengeManager {
		IReadOnlyList<ChallengeData> GetChallenges();

		Task<IReadOnlyList<ChallengeData>> GetFreshChallengesAsync();

		Task Register( int id );
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// SupportsCommands takes a CommandType, which is a flag value, whereas SendCommand takes a
	/// Command object and returns a bool.
	/// </summary>
	public interface IDeviceCommandProcessor {
		bool SupportsCommands( Commands.CommandType command );

		bool SendCommand( Commands.Command command );
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// Read-only doubles for rider, bike and air; the interface fixes no units and does not tie
	/// TotalWeight to UserWeight and BikeWeight, so an implementation decides how it is formed.
	/// </summary>
	public interface IDeviceEnvironment {
		double UserWeight { get; }

		double BikeWeight { get; }

		double WheelCircumference { get; }

		double TotalWeight { get; }

		double WindSpeed { get; }

		double WindResistanceCoefficient { get; }

		double RollingResistanceCoefficient { get; }
	}
}

namespace Sydenor.Backend.Device.Autoscan {
	/// <summary>
	/// None is 0, the value of an unset field; the other members name scan and connect phases.
	/// </summary>
	public enum AutoscanProgress {
		None = 0,
		Scan = 1,
		ConnectPower = 2,
		ConnectOther = 3,
	}
}

namespace Sydenor.Backend.Device.Calibration {
	public enum RollDownCalibrationType {
		HitSpeed = 0,
		KeepSpeed = 1,
	}

	/// <summary>
	/// NotSupported is 0, so a zeroed status reads as not supported rather than not calibrated; the
	/// outcomes Success and Failed are 5 and 6.
	/// </summary>
	public enum RollDownCalibrationStatus {
		NotSupported = 0,
		NotCalibrated = 1,
		WarmUp = 2,
		Initializing = 3,
		InProgress = 4,
		Success = 5,
		Failed = 6,
	}
}

namespace Sydenor.Backend.Device.Commands {
	/// <summary>
	/// Starts at 1 with no zero member; values 1 to 4 coincide with the Success, NotSupported,
	/// InvalidParameter and OperationFailed response values declared for the control points below,
	/// while 5 to 7 appear only here.
	/// </summary>
	public enum CommandResponseCode {
		Success = 1,
		NotSupported = 2,
		InvalidParameter = 3,
		OperationFailed = 4,
		UnexpectedResult = 5,
		TypeMismatch = 6,
		Expired = 7,
	}
}

namespace Sydenor.Backend.Device.Commands {
	/// <summary>
	/// Each member is one bit, so several commands combine into one value: SetTargetPower |
	/// SetTargetSlope is 0x3, and (mask &amp; CommandType.SetTargetSlope) != 0 tests one of them.
	/// The long base type is required because GetSensorLocation (0x8000000000, bit 39),
	/// GetSupportedSensorLocations (bit 40) and RequestFtmsControl (0x4000000000000, bit 50) do not
	/// fit in 32 bits, and GetPnPId at 0x80000000 is bit 31, the sign bit of an int.
	/// </summary>
	[Flags]
	public enum CommandType : long {
		None = 0,
		SetTargetPower = 0x1,
		SetTargetSlope = 0x2,
		SetTargetGear = 0x4,
		GetCurrentGear = 0x8,
		GetResistanceControlType = 0x10,
		SetResistanceControlType = 0x20,
		SupportGearing = 0x40,
		SetCircumference = 0x80,
		SetSystemWeight = 0x100,
		GetSimModeParameters = 0x200,
		GetAutoZeroSupport = 0x400,
		GetAutoZero = 0x800,
		SetAutoZero = 0x1000,
		SetManualZeroSupport = 0x2000,
		SetManualZero = 0x4000,
		RequestCrankLength = 0x8000,
		SetCrankLength = 0x10000,
		WarmupRollDownCalibration = 0x20000,
		StartRollDownCalibration = 0x40000,
		StopRollDownCalibration = 0x80000,
		GetRollDownCalibrationStatus = 0x100000,
		GetRollDownCalibrationParameters = 0x200000,
		GetRollDownCalibrationType = 0x400000,
		GetBatteryLevel = 0x40000000,
		GetPnPId = 0x80000000,
		GetSensorLocation = 0x8000000000,
		GetSupportedSensorLocations = 0x10000000000,
		RequestFtmsControl = 0x4000000000000,
	}
}

namespace Sydenor.Backend.Device.Commands {
	/// <summary>
	/// The payload is typed as object, so a receiver casts responseData to whatever type the
	/// command yields, and an explicit cast to the wrong type throws InvalidCastException.
	/// </summary>
	public delegate void CommandAction( CommandResponseStatus responseStatus, object responseData );
}

namespace Sydenor.Backend.Device.Ble {
	/// <summary>
	/// State of the iOS Bluetooth device.
	/// </summary>
	public enum BleState {
		/// <summary>
		/// Unknown is 0, so a state that was never set reads as Unknown rather than Off.
		/// </summary>
		Unknown = 0,
		Unavailable = 1,
		Unauthorize = 2,
		Reseting = 3,
		Off = 4,
		On = 5,
	}
}

namespace Sydenor.Backend.Device.Ble {
	/// <summary>
	/// Numbered 0 to 16 without gaps, so a raw location number casts straight to a member; a number
	/// above 16 still casts but names no member, and Enum.IsDefined returns false for it.
	/// </summary>
	public enum SensorLocation {
		Other = 0,
		TopOfShoe = 1,
		InShoe = 2,
		Hip = 3,
		FrontWheel = 4,
		LeftCrank = 5,
		RightCrank = 6,
		LeftPedal = 7,
		RightPedal = 8,
		FrontHub = 9,
		RearDropout = 10,
		Chainstay = 11,
		RearWheel = 12,
		RearHub = 13,
		Chest = 14,
		Spider = 15,
		ChainRing = 16,
	}
}

namespace Sydenor.Backend.Device.Ble {
	/// <summary>
	/// Both type parameters are contravariant, so a handler written as TEventHandler&lt;object,
	/// BleState&gt; can be assigned where TEventHandler&lt;IBleHwInterface, BleState&gt; is
	/// expected.
	/// </summary>
	public delegate void TEventHandler< in TSender, in TEventArgs >( TSender sender, TEventArgs args );
}

namespace Sydenor.Backend.Device.Ble.Csc {
	/// <summary>
	/// Primary flags for the FeatureCharacteristic.
	/// </summary>
	[Flags]
	internal enum FeatureFlags {
		/// <summary>
		/// Bits 0 to 2, visible only inside this assembly; a feature value of 3 reports both wheel
		/// and crank revolution support, and MultipleLocation adds 4.
		/// </summary>
		WheelRevolution = 1 << 0,
		CrankRevolution = 1 << 1,
		MultipleLocation = 1 << 2,
	}
}

namespace Sydenor.Backend.Device.Ble.Csc {
	/// <summary>
	/// Request opcodes are 1 to 4 and the response opcode is 16; the cycling power control point
	/// below uses 32 for its response and gives 16 to StartEnhancedOffsetCompensation, so opcodes
	/// from the two sets cannot be interchanged.
	/// </summary>
	public enum ControlPointOpCodes {
		_Reserved = 0,
		SetCumulativeValue = 1,
		StartSensorCalibration = 2,
		UpdateSensorLocations = 3,
		RequestSupportedSensorLocations = 4,
		ResponseCode = 16,
	}
}

namespace Sydenor.Backend.Device.Ble.Csc {
	public enum ControlPointResponseValue {
		Success = 1,
		NotSupported = 2,
		InvalidParameter = 3,
		OperationFailed = 4,
	}
}

namespace Sydenor.Backend.Device.Ble.Csc {
	/// <summary>
	/// Primary flags for the CscMeasurement.
	/// </summary>
	[Flags]
	public enum MeasurementFlags {
		/// <summary>
		/// Same bit positions as the feature flags above; a measurement flags value of 2 reports
		/// crank revolution data only.
		/// </summary>
		WheelRevolution = 1 << 0,
		CrankRevolution = 1 << 1,
	}
}

namespace Sydenor.Backend.Device.Ble.CycleOps {
	/// <summary>
	/// Every value from 0x1000 to 0x100C lies below short.MaxValue (0x7FFF), so each fits the short
	/// base type without overflow.
	/// </summary>
	public enum ControlPointOpCode : short {
		SetControlAndTarget = 0x1000,
		GetControlAndTarget = 0x1001,
		SetGearRatio = 0x1002,
		GetGearRatio = 0x1003,
		GetWheelCircumference = 0x1004,
		BeamOutOfBoundsIndication = 0x1005,
		SetHubAddress = 0x1006,
		GetHubAddress = 0x1007,
		PairToHub = 0x1008,
		MeasuredRollDownTimeIndication = 0x1009,
		GetCalibrationValue = 0x100A,
		_Removed = 0x100B,
		SetWheelCircumference = 0x100C,
	}
}

namespace Sydenor.Backend.Device.Ble.CycleOps {
	/// <summary>
	/// Byte-sized, 0 to 7; HeadlessMode is 0, so a zeroed control type reads as headless.
	/// </summary>
	public enum ControlType : byte {
		HeadlessMode = 0,
		ManualPower = 1,
		ManualSlope = 2,
		PowerRange = 3,
		WarmUp = 4,
		RollDownCalibration = 5,
		ManualCalibration = 6,
		RestoreToFactoryDefault = 7,
	}
}

namespace Sydenor.Backend.Device.Ble.CycleOps {
	/// <summary>
	/// Unknown is 0 and named products start at 11, so numbers 1 to 10, or above 24, cast to
	/// unnamed values.
	/// </summary>
	public enum ProductType {
		Unknown = 0,
		PowerTap = 11,
		PowerBeam = 14,
		Phantom = 15,
		PowerTapDual = 16,
		C1ChainRing = 17,
		P1Pedal = 18,
		JouleGps = 19,
		DirectDriveTrainer = 20,
		DualSpeedCadence = 21,
		PowerCalDuo = 22,
		PowerTapHighSpeed = 23,
		PowerTapG4 = 24,
	}
}

namespace Sydenor.Backend.Device.Ble.CycleOps {
	/// <summary>
	/// Success is 1 while the failure codes sit at 0xFC to 0xFE (252 to 254); any other number is
	/// unnamed.
	/// </summary>
	public enum ResponseCode : ushort {
		Success = 1,
		OperationFailed = 0xFC,
		InvalidParameters = 0xFD,
		OperationNotSupported = 0xFE,
	}
}

namespace Sydenor.Backend.Device.Ble.CycleOps {
	/// <summary>
	/// Values 0 to 2 name speed states and 3 to 6 name test states, with TestPassed 5 and
	/// TestFailed 6.
	/// </summary>
	public enum ResponseStatus {
		SpeedOk = 0,
		SpeedUp = 1,
		SlowDown = 2,
		TestInitializing = 3,
		TestInProgress = 4,
		TestPassed = 5,
		TestFailed = 6,
	}
}

namespace Sydenor.Backend.Device.Ble.CycleOps {
	public enum SystemWeightCommands : byte {
		SetSystemWeight = 0x01,
		GetSystemWeight = 0x02,
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	/// <summary>
	/// Two values, so one bit can carry them, as the same-named bit 3 in the cycling power
	/// MeasurementFlags does: clear is 0, set is 1.
	/// </summary>
	public enum AccumulatedTorqueSource : int {
		WheelBased = 0,
		CrankBased = 1,
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	/// <summary>
	/// Request opcodes run 1 to 16 and the response opcode is 32.
	/// </summary>
	[Flags]
	public enum ControlPointOpCodes {
		_Reserved = 0,
		SetCumulativeValue = 1,
		UpdateSensorLocation = 2,
		RequestSupportedSensorLocations = 3,
		SetCrankLength = 4,
		RequestCrankLength = 5,
		SetChainLength = 6,
		RequestChainLength = 7,
		SetChainWeight = 8,
		RequestChainWeight = 9,
		SetSpanLength = 10,
		RequestSpanLength = 11,
		StartOffsetCompensation = 12,
		MaskCyclingPowerMeasurementCharacteristicContent = 13,
		RequestSamplingRate = 14,
		RequestFactoryCalibrationDate = 15,
		StartEnhancedOffsetCompensation = 16,
		ResponseCode = 32,
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	public enum ControlPointResponseValue {
		Success = 1,
		NotSupported = 2,
		InvalidParameter = 3,
		OperationFailed = 4,
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	/// <summary>
	/// Four values, 0 to 3, which fill exactly two bits.
	/// </summary>
	public enum DistributeSystemSupport {
		Unspecified = 0,
		NotSupported = 1,
		Supported = 2,
		RFU = 3,
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	[Flags]
	public enum FeatureFlags {
		PedalPowerBalanceSupported = (1 << 0),
		AccumulatedTorqueSupported = (1 << 1),
		WheelRevolutionDataSupported = (1 << 2),
		CrankRevolutionDataSupported = (1 << 3),
		ExtremeMagnitudesSupported = (1 << 4),
		ExtremeAnglesSupported = (1 << 5),
		DeadSpotAnglesSupported = (1 << 6),
		AccumulatedEnergySupported = (1 << 7),
		OffsetCompensationIndicatorSupported = (1 << 8),
		OffsetCompensationSupported = (1 << 9),
		CyclingPowerMeasurementCharacteristicContentMaskingSupported = (1 << 10),
		MultipleSensorLocationsSupported = (1 << 11),
		CrankLengthAdjustmentSupported = (1 << 12),
		ChainLengthAdjustmentSupported = (1 << 13),
		ChainWeightAdjustmentSupported = (1 << 14),
		SpanLengthAdjustmentSupported = (1 << 15),
		SensorMeasurementContext = (1 << 16),
		InstantaneousMeasurementDirectionSupported = (1 << 17),
		FactoryCalibrationDateSupported = (1 << 18),
		EnhancedOffsetCompensationSupported = (1 << 19),
		/// <summary>
		/// These two members overlap: DistributeSystemSupport1 is bits 20 and 21 (0x300000),
		/// DistributeSystemSupport2 bit 21 alone. A value with only bit 21 set passes
		/// HasFlag(DistributeSystemSupport2) but fails HasFlag(DistributeSystemSupport1); with both
		/// bits set both tests pass.
		/// </summary>
		DistributeSystemSupport1 = (1 << 21) | (1 << 20),
		DistributeSystemSupport2 = (1 << 21),
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	[Flags]
	public enum MeasurementFlags {
		/// <summary>
		/// Bits 0 to 12 combine; for example 0x21 is PedalPowerBalancePresent |
		/// CrankRevolutionDataPresent.
		/// </summary>
		PedalPowerBalancePresent = (1 << 0),
		PedalPowerBalanceReference = (1 << 1),
		AccumulatedTorquePresent = (1 << 2),
		AccumulatedTorqueSource = (1 << 3),
		WheelRevolutionDataPresent = (1 << 4),
		CrankRevolutionDataPresent = (1 << 5),
		ExtremeForceMagnitudesPresent = (1 << 6),
		ExtremeTorqueMagnitudesPresent = (1 << 7),
		ExtremeAnglesPresent = (1 << 8),
		TopDeadSpotAnglePresent = (1 << 9),
		BottomDeadSpotAnglePresent = (1 << 10),
		AccumulatedEnergyPresent = (1 << 11),
		OffsetCompensationIndicator = (1 << 12),
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	/// <summary>
	/// Values 0 and 1, the two states of the one-bit PedalPowerBalanceReference flag (bit 1) in
	/// MeasurementFlags.
	/// </summary>
	public enum PedalPowerBalanceReference {
		Unknown = 0,
		Left = 1,
	}
}

namespace Sydenor.Backend.Device.Ble.CyclingPower {
	/// <summary>
	/// Values 0 and 1, the two states of a single bit such as SensorMeasurementContext (bit 16) in
	/// FeatureFlags.
	/// </summary>
	public enum SenorMeasurementContext : int {
		ForceBased = 0,
		TorqueBased = 1,
	}
}

namespace Sydenor.Backend.Device.Ble.DeviceInformation {
	/// <summary>
	/// Byte values 1 and 2; 0 has no member, so a zeroed field matches neither source.
	/// </summary>
	public enum VendorIdSource : byte {
		BluetoothSIG = 0x01,
		UsbImplementersForum = 0x02,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Requests use 0x00 to 0x14 and the response opcode is 0x80, the high bit of a byte, so a
	/// leading 0x80 marks a response rather than a request; RequestControl is 0, the value of a
	/// zeroed field.
	/// </summary>
	public enum ControlPointOpCode : byte {
		RequestControl = 0x00,
		Reset = 0x01,
		TargetSpeed = 0x02,
		TargetInclination = 0x03,
		TargetResistanceLevel = 0x04,
		TargetPower = 0x05,
		TargetHeartRate = 0x06,
		StartOrResume = 0x07,
		StopOrPause = 0x08,
		TargetExpendEnergy = 0x09,
		TargetNumberOfSteps = 0x0A,
		TargetNumberOfStrides = 0x0B,
		TargetDistance = 0x0C,
		TargetTrainingTime = 0x0D,
		TargetTime2Zones = 0x0E,
		TargetTime3Zones = 0x0F,
		TargetTime5Zones = 0x10,
		IndoorBikeSimulationParameter = 0x11,
		WheelCircumference = 0x12,
		SpinDown = 0x13,
		TargetCadence = 0x14,
		ResponseOpCode = 0x80,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Reserved is 0; ControlNotPermitted (5) is the one value beyond the four shared with the
	/// other control point result sets.
	/// </summary>
	public enum ControlPointResponseValue : byte {
		Reserved = 0x00,
		Success = 0x01,
		NotSupported = 0x02,
		InvalidParameter = 0x03,
		OperationFailed = 0x04,
		ControlNotPermitted = 0x05,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Bits 0 to 16 of an unsigned 32-bit field; a machine reporting cadence and power has 0x4002.
	/// </summary>
	[Flags]
	public enum FeatureFlags : uint {
		AverageSpeed = 1u << 0,
		Cadence = 1u << 1,
		TotalDistance = 1u << 2,
		Inclination = 1u << 3,
		ElevationGain = 1u << 4,
		Pace = 1u << 5,
		StepCount = 1u << 6,
		ResistanceLevel = 1u << 7,
		StrideCount = 1u << 8,
		ExtendedEnergy = 1u << 9,
		HeartRate = 1u << 10,
		MetabolicEquivalent = 1u << 11,
		ElapsedTime = 1u << 12,
		RemainingTime = 1u << 13,
		Power = 1u << 14,
		ForceOnBeltAndPowerOutput = 1u << 15,
		DataRetention = 1u << 16,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Describe the types of data types present present within the <see cref="IndoorBikeData"/> characteristic.
	/// </summary>
	[Flags]
	public enum IndoorBikeDataFlag {
		/// <summary>
		/// Each set bit adds a field to the record, so the flags decide which fields follow; for
		/// example 0x44 is InstantCadence | InstantPower.
		/// </summary>
		MoreData = 1 << 0,
		AverageSpeed = 1 << 1,
		InstantCadence = 1 << 2,
		AverageCadence = 1 << 3,
		TotalDistance = 1 << 4,
		ResistanceLevel = 1 << 5,
		InstantPower = 1 << 6,
		AveragePower = 1 << 7,
		ExpendedEnergy = 1 << 8,
		HeartRate = 1 << 9,
		MetabolicEquivalent = 1 << 10,
		ElapsedTime = 1 << 11,
		RemainingTime = 1 << 12,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Byte values 1 to 4 with 0 reserved; the name is shared with StatusOpCode.SpinDownStatus
	/// (0x14).
	/// </summary>
	public enum SpinDownStatus : byte {
		_Reserved = 0,
		SpinDownRequested = 1,
		Success = 2,
		Error = 3,
		StopPedaling = 4,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Codes 0x01 to 0x15 name changes; ControlPermissionLost sits apart at 0xFF, the largest byte
	/// value.
	/// </summary>
	public enum StatusOpCode : byte {
		_Reserved = 0,
		Reset = 0x01,
		StopOrPauseByUser = 0x02,
		StopBySafetyKey = 0x03,
		StartOrResumeByUser = 0x04,
		TargetSpeedChanged = 0x05,
		TargetInclineChanged = 0x06,
		TargetResistanceLevelChanged = 0x07,
		TargetPowerChanged = 0x08,
		TargetHeartRateChanged = 0x09,
		TargetExpendedEnergyChanged = 0x0A,
		TargetNumberOfStepsChanged = 0x0B,
		TargetNumberOfStridesChanged = 0x0C,
		TargetDistanceChanged = 0x0D,
		TargetTrainingTimeChanged = 0x0E,
		TargetTimeIn2HeartRateZonesChanged = 0x0F,
		TargetTimeIn3HeartRateZonesChanged = 0x10,
		TargetTimeIn5HeartRateZonesChanged = 0x11,
		IndoorBikeSimulationParametersChanged = 0x12,
		WheelCircumferenceChanged = 0x13,
		SpinDownStatus = 0x14,
		TargetCadenceChanged = 0x15,
		ControlPermissionLost = 0xFF,
	}
}

namespace Sydenor.Backend.Device.Ble.Ftms {
	/// <summary>
	/// Bits 0 to 16 of an unsigned 32-bit field; for example 0x2008 is Power |
	/// BikeSimulationParams.
	/// </summary>
	[Flags]
	public enum TargetSettingsFlags : uint {
		Speed = 1u << 0,
		Inclination = 1u << 1,
		ResistanceLevel = 1u << 2,
		Power = 1u << 3,
		HearRate = 1u << 4,
		ExpendedEnergy = 1u << 5,
		StepNumber = 1u << 6,
		StrideNumber = 1u << 7,
		Distance = 1u << 8,
		Time = 1u << 9,
		TimeIn2HRZones = 1u << 10,
		TimeIn3HRZones = 1u << 11,
		TimeIn5HRZones = 1u << 12,
		BikeSimulationParams = 1u << 13,
		WheelCircumference = 1u << 14,
		SpinDown = 1u << 15,
		Cadence = 1u << 16,
	}
}

namespace Sydenor.Backend.Device.Ble.Wahoo {
	/// <summary>
	/// None is 0 and Response 1, while the mode commands use 0x42, 0x43 and 0x46; numbers in
	/// between have no member.
	/// </summary>
	public enum ControlPointOpCode : byte {
		None = 0x00,
		Response = 0x01,
		SetErgMode = 0x42,
		SetSimMode = 0x43,
		SetGrade = 0x46,
	}
}

namespace Sydenor.Backend.Device.Ble.Wahoo {
	/// <summary>
	/// Resistance is 0, so an unset mode reads as Resistance, not Standard.
	/// </summary>
	public enum ResistanceMode {
		Resistance = 0,
		Standard = 1,
		Ergo = 2,
		Sim = 3,
	}
}

namespace Sydenor.Backend.Device.Ble.Wahoo {
	/// <summary>
	/// Here Success is 1 and 0 is Reserved, whereas in ResponseStatusCode below Success is 0, so
	/// codes from the two enums cannot be compared by number.
	/// </summary>
	public enum ResponseCode {
		Reserved = 0x00,
		Success = 0x01,
		OperationNotSupported = 0x02,
		UnspecifiedError = 0x03,
		AuthenticateFailed = 0x04,
		CalibrationError = 0x05,
		TrainerError = 0x40,
	}
}

namespace Sydenor.Backend.Device.Ble.Wahoo {
	/// <summary>
	/// No member has the value 3, so a status of 3 casts to an unnamed value.
	/// </summary>
	public enum ResponseStatusCode {
		Success = 0x00,
		UnspecifiedError = 0x01,
		WrongMode = 0x02,
		RangeError = 0x04,
		WrongState = 0x05,
		InvalidParam = 0x06,
		AntConfigError = 0x07,
	}
}

namespace Sydenor.Backend.Device.Ble.HwInterface {

	/// <summary>
	/// Each constant's value is the same text as its own member name.
	/// </summary>
	public static class HwInterfaceConst {
		/// <summary>
		/// Action called after successful write BLE characteristic data.
		/// </summary>
		public const string BleMessageStatusSuccess = "BleMessageStatusSuccess";

		/// <summary>
		/// Action called after failed to write BLE characteristic data.
		/// </summary>
		public const string BleMessageStatusError = "BleMessageStatusError";
	}

	public enum BleHwInterfaceErrorCodes {
		/// <summary>
		/// https://developer.apple.com/documentation/corebluetooth/cberror/2876195-connectionlimitreached?language=objc
		/// </summary>
		CBErrorConnectionLimitReached = 11,
	}

	/// <summary>
	/// Message type received from HW layer
	/// Must be same as native message
	/// </summary>
	public enum BleMessageType {
		/// <summary>
		/// Values run 0 to 11 without gaps, so an incoming integer in that range casts straight to
		/// a member; Log at 0 is also what a zeroed field holds.
		/// </summary>
		Log = 0,
		HwInterfaceDeInitialized = 1,
		HwInterfaceError = 2,
		ManagerStateUpdated = 3,
		PeripheralDiscovered = 4,
		PeripheralConnected = 5,
		PeripheralDisconnected = 6,
		ServicesDiscovered = 7,
		CharacteristicsDiscovered = 8,
		CharacteristicUpdated = 9,
		CharacteristicWrote = 10,
		CharacteristicNotificationEnabled = 11,
	}

	/// <summary>
	/// WriteWithResponse is 0, the default; under it the peripheral acknowledges the write, which
	/// WriteWithoutResponse omits.
	/// </summary>
	public enum BleCharacteristicWriteType {
		WriteWithResponse = 0,
		WriteWithoutResponse = 1,
	}

	/// <summary>
	/// The first parameter names the object acted on, and BleResponse or BleResponse&lt;T&gt;
	/// carries the outcome and any result, such as a service list, a characteristic list or a
	/// byte[] value. CharacteristicReadCallback and CharacteristicUpdatedCallback share one
	/// signature but are separate delegate types, so an instance of one cannot be passed as the
	/// other, though the same method can be assigned to both.
	/// </summary>
	public delegate void PeripheralDiscoveredCallback( Scan.BleAdvertisementInfo advInfo );
	public delegate void PeripheralConnectedCallback( BlePeripheralInfo peripheral, BleResponse response );
	public delegate void PeripheralDisconnectedCallback( BlePeripheralInfo peripheral, BleResponse response );
	public delegate void ServicesDiscoveredCallback( BlePeripheralInfo peripheral, BleResponse<List<BleServiceInfo>> response );
	public delegate void CharacteristicsDiscoveredCallback( BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response );
	public delegate void CharacteristicReadCallback( BleCharacteristicInfo characteristic, BleResponse<byte[]> response );
	public delegate void CharacteristicWroteCallback( BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response );
	public delegate void CharacteristicNotificationEnabledCallback( BleCharacteristicInfo characteristic, BleResponse response );
	public delegate void CharacteristicUpdatedCallback( BleCharacteristicInfo characteristic, BleResponse<byte[]> response );

	/// <summary>
	/// Operations return void or bool and hand outcomes to the supplied callback;
	/// BluetoothStateChanged and HwInterfaceError report adapter-wide changes, and IsDisposed lets
	/// a holder check the instance before calling into it.
	/// </summary>
	public interface IBleHwInterface : IDisposable
	{
		/// <summary>
		/// Current state of the iOS BluetoothDriver.
		/// </summary>
		BleState BleState { get; }

		bool IsDisposed { get; }

		event TEventHandler< IBleHwInterface, BleState > BluetoothStateChanged;
		event TEventHandler< IBleHwInterface, BleHwInterfaceError > HwInterfaceError;

		/// <summary>
		/// The callback receives a BleAdvertisementInfo rather than a BlePeripheralInfo;
		/// GetPeripheral takes an address string and returns the BlePeripheralInfo type that
		/// ConnectPeripheral and DiscoverServices take.
		/// </summary>
		void ScanForPeripheralsWithServices( List<Guid> serviceUuid, PeripheralDiscoveredCallback callback );

		void StopScan();

		BlePeripheralInfo GetPeripheral( string address );

		void ConnectPeripheral( BlePeripheralInfo peripheral, PeripheralConnectedCallback callback );

		/// <summary>
		/// Disconnect peripheral AND release, after this method IBleHwInterface release peripheral
		/// Produce error message when:
		///	  You pass a null reference  since there is no object to dispose.
		///	  You pass a disposed peripheral since there is no object to dispose.
		/// </summary>
		void DisconnectPeripheral( BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback );

		/// <summary>
		/// Takes no callback, unlike DisconnectPeripheral, so it has no channel to report an
		/// outcome.
		/// </summary>
		void ReleasePeripheral( BlePeripheralInfo peripheral );

		void DiscoverServices( BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback );

		void DiscoverCharacteristic( BleServiceInfo service, CharacteristicsDiscoveredCallback callback );

		void ReadCharacteristic( BleCharacteristicInfo characteristic, CharacteristicReadCallback callback );

		/// <summary>
		/// The only operation here with a bool result, so the call gives an immediate answer
		/// besides the callback, whose BleResponse carries the write type used.
		/// </summary>
		bool WriteCharacteristic( BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback );

		/// <summary>
		/// The callback reports on enabling notifications; the values themselves go to the action
		/// registered through RegisterCharacteristicUpdatedAction for the same
		/// BleCharacteristicInfo.
		/// </summary>
		void SubscribeCharacteristic( BleCharacteristicInfo characteristicInfo, CharacteristicNotificationEnabledCallback callback );

		void RegisterPeripheralDisconnectedAction( BlePeripheralInfo peripheral, PeripheralDisconnectedCallback action );

		/// <summary>
		/// Takes the peripheral and no delegate, so the registration is identified by the
		/// peripheral alone.
		/// </summary>
		void UnregisterPeripheralDisconnectedAction( BlePeripheralInfo peripheral );

		void RegisterCharacteristicUpdatedAction( BleCharacteristicInfo characteristic, CharacteristicUpdatedCallback action );

		/// <summary>
		/// Likewise identified by the characteristic alone, with no delegate passed.
		/// </summary>
		void UnregisterCharacteristicUpdatedAction( BleCharacteristicInfo characteristic );
	}
}

namespace Sydenor.Backend.Device.Ble.HwInterface.Win {
	/// <summary>
	/// Declared without an access modifier, so it is internal to this assembly; HardwareNotFound is
	/// 0, so a zeroed status reads as no hardware, while Unknown is 4.
	/// </summary>
	enum WclBleManagerStatus {
		HardwareNotFound = 0,
		UnsupportedRadio = 1,
		RadioOff = 2,
		RadioOn = 3,
		Unknown = 4,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	/// <summary>
	/// Pass is 0, so a zeroed field reads as passed; Uninitialized is 255, the largest byte value,
	/// used by no other member.
	/// </summary>
	public enum CommandStatus : byte {
		Pass = 0,
		Fail = 1,
		NotSupported = 2,
		Rejected = 3,
		Pending = 4,
		Uninitialized = 255
	}
}

namespace Sydenor.Backend.Device.Tacx {
	/// <summary>
	/// Named values are 16 and 19 to 25; 17, 18, anything below 16 and anything above 25 have no
	/// member.
	/// </summary>
	public enum FeDeviceType : byte {
		General = 16,
		Treadmill = 19,
		Elliptical = 20,
		StationaryBike = 21,
		Rower = 22,
		Climber = 23,
		NordicSkier = 24,
		Trainer = 25,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	/// <summary>
	/// Indicates the current status of the FE and controls the FE HR data field has the HR on event, rollover or using heart rate beat edge. This is also used to change FE state.
	/// </summary>
	public enum FeGeneralCapabilitiesBits : byte {
		/// <summary>
		/// Masking a byte with HrSourceType1 | HrSourceType2 (0x3) gives 0 to 3, the same range as
		/// HrSourceType; for example 0x7 masked gives 3.
		/// </summary>
		HrSourceType1 = 0x1,
		HrSourceType2 = 0x2,
		DistanceTraveledEnabled = 0x4,
		VirtualSpeed = 0x8,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	public enum FeGeneralStatus : byte {
		Reserved = 0,
		Asleep = 1,
		Ready = 2,
		InUse = 3,
		Finished = 4,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	public enum FeGeneralStatusBits : byte {
		/// <summary>
		/// Masking with Status1 | Status2 | Status3 (0x7) gives 0 to 7, a range that covers the
		/// FeGeneralStatus values 0 to 4.
		/// </summary>
		Status1 = 0x1,
		Status2 = 0x2,
		Status3 = 0x4,
		LapToggle = 0x8, // Toggles every lap
	}
}

namespace Sydenor.Backend.Device.Tacx {
	/// <summary>
	/// Masking with TargetPowerLimits1 | TargetPowerLimits2 (0x3) gives 0 to 3, the range of
	/// TargetPowerLimits from Ok to Undetermined.
	/// </summary>
	public enum FeTrainerFlagsBits : byte {
		TargetPowerLimits1 = 0x1,
		TargetPowerLimits2 = 0x2,
		Reserved1 = 0x4,
		Reserved2 = 0x8,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	public enum HrSourceType {
		Unknown = 0,
		AntSensor = 1,
		Em5KhzSensor = 2,
		HandSensor = 3,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	[Flags]
	public enum TacxCapabilitiesFlags {
		/// <summary>
		/// Combinable bits; 0x5 is BasicResistanceSupport | SimulationModeSupport without
		/// TargetPowerSupport.
		/// </summary>
		BasicResistanceSupport = (1 << 0),
		TargetPowerSupport = (1 << 1),
		SimulationModeSupport = (1 << 2),
	}
}

namespace Sydenor.Backend.Device.Tacx {
	/// <summary>
	/// Page numbers as bytes; a number not listed casts to an unnamed value, so a switch over page
	/// numbers reaches its default branch for it.
	/// </summary>
	public enum TacxFecPages : byte {
		GeneralFeData = 16,
		TrainerSpecificData = 25,
		Power = 49,
		Wind = 50,
		Slope = 51,
		Capabilities = 54,
		UserConfiguration = 55,
		CommandStatusRequest = 70,
		CommandStatusResponse = 71,
		ManufacturerIdentification = 80,
		ProductInformation = 81
	}
}

namespace Sydenor.Backend.Device.Tacx {
	public enum TargetPowerLimits : byte {
		Ok = 0,
		Low = 1,
		High = 2,
		Undetermined = 3,
	}
}

namespace Sydenor.Backend.Device.Tacx {
	/// <summary>
	/// Combinable bits; 0x3 is both calibration bits set.
	/// </summary>
	[Flags]
	public enum TrainerStatus : byte {
		BicyclePowerCalibration = 0x1,
		ResistanceCalibration = 0x2,
		UserConfiguration = 0x4,
		Reserved = 0x8,
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// Unknown is 0, the value of a zeroed field, and Disposed is 4.
	/// </summary>
	public enum DeviceAdapterState {
		Unknown = 0,
		Unavailable = 1,
		Off = 2,
		On = 3,
		Disposed = 4,
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// Samples are pushed through SampleChanged and can also be polled, all at once through
	/// CurrentValues or one SydenorAttribute at a time through CurrentValue; SourceDevices lists
	/// the BaseDevice objects behind the source and Type gives its SampleSourceType.
	/// </summary>
	public interface ISampleSource {
		event EventHandler<Training.Sample.TrainingSample> SampleChanged;

		IEnumerable<Training.Sample.TrainingSample> CurrentValues { get; }

		IEnumerable<SydenorAttribute> SupportedAttributes { get; }

		IEnumerable<BaseDevice> SourceDevices { get; }

		SampleSourceType Type { get; }

		Training.Sample.TrainingSample CurrentValue( SydenorAttribute attribute );
	}

	public enum SampleSourceType {
		SimpleDevice = 0,
		DistributedSystem = 1,
		ClassicTrainer = 2,
		BikeDeviceSet = 3,
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// Simulator is 0, so a zeroed field reads as the simulator rather than BLE or ANT.
	/// </summary>
	public enum ConnectionInterface {
		Simulator = 0,
		BLE = 1,
		ANT = 2,
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// Connecting is 0, so a zeroed status reads as connecting; Released (3) is a value distinct
	/// from Disconnected (2).
	/// </summary>
	public enum DeviceConnectionStatus {
		Connecting = 0,
		Connected = 1,
		Disconnected = 2,
		Released = 3,
	}
}

namespace Sydenor.Backend.Device {
	/// <summary>
	/// State is a single value while GetState answers for one ConnectionInterface; IsDeviceCreated
	/// lets a caller check a DeviceInfo before CreateDevice, ReleaseDevice returns a bool, and
	/// SignalStrength looks a device up by address string, not by BaseDevice.
	/// </summary>
	public interface IDeviceAdapter : IDisposable {
		IEnumerable<ConnectionInterface> Interfaces { get; }

		DeviceAdapterState State { get; }

		DeviceAdapterState GetState( ConnectionInterface connectionInterface );

		bool StartScan();

		void StopScan();

		bool IsScanning { get; }

		bool IsDeviceCreated( DeviceInfo deviceInfo );

		BaseDevice CreateDevice( DeviceInfo deviceInfo );

		bool ReleaseDevice( BaseDevice device );

		IEnumerable<BaseDevice> GetDevices();

		bool IsDisposed { get; }

		void Reset();

		SignalStrength SignalStrength( string deviceAddress );
	}
}

namespace Sydenor.Backend {
	/// <summary>
	/// Numbers have gaps, and the last three members take implicit values counting on from
	/// PedalSmoothnessRight at 31: PowerToothSize is 32, VectorAngle 33 and VectorMagnitude 34, so
	/// inserting a member before them shifts their numbers.
	/// </summary>
	public enum SydenorAttribute {
		None = 0,
		HeartRate = 1,
		Cadence = 2,
		Speed = 3,
		Power = 4,
		Altitude = 5,
		PowerBalance = 10,
		Distance = 12,
		Latitude = 18,
		Longitude = 19,
		TargetPower = 23,
		TargetPowerPerKg = 24,
		TargetFTP = 25,
		TargetSlope = 26,
		TorqueEffectivenessLeft = 28,
		TorqueEffectivenessRight = 29,
		PedalSmoothnessLeft = 30,
		PedalSmoothnessRight = 31,
		PowerToothSize,
		VectorAngle,
		VectorMagnitude,
	}
}

namespace Sydenor.Backend.Device.Ble.Service {
	/// <summary>
	/// Preparing is 0, so a zeroed state reads as preparing.
	/// </summary>
	public enum ServiceState {
		Preparing = 0,
		Ready = 1,
		Failed = 2,
	}
}

namespace Sydenor.Backend.DeviceSet {
	/// <summary>
	/// LoadBike takes no key and returns one BikeData, and SaveBike takes one back, so this
	/// interface deals with a single bike.
	/// </summary>
	public interface IBikeDao {
		BikeData LoadBike();

		void SaveBike( BikeData bike );
	}
}
