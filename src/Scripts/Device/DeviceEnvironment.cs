/*
 * Process-wide singleton holding the physical parameters for devices: user and bike weight, wheel
 * circumference, and fixed wind and rolling resistance values. Each of the three settable values
 * rejects anything below double.Epsilon, ignores changes smaller than ComparisionTolerance and
 * otherwise publishes DeviceEnvironmentChangedMessage.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device.Messages;

namespace Sydenor.Backend.Device
{
	public class DeviceEnvironment : IDeviceEnvironment
	{
		public const double DefaultWindSpeed = 0;
			
		public const double RollingResistanceCoefficientWoodenTrack = 0.001;
			
		public const double RollingResistanceCoefficientSmoothConcrete = 0.002;
			
		public const double RollingResistanceCoefficientAsphaltRoad = 0.004;
			
		public const double RollingResistanceCoefficientRoughRoad = 0.008;
			
		public const double DefaultRollingResistanceCoefficient = RollingResistanceCoefficientAsphaltRoad;
			
		public const double DefaultWindResistanceCoefficient = 0.51;
			
		public const double DefaultUserWeight = 75; // kg
			
		public const double DefaultBikeWeight = 10; // kg
			
		public const double DefaultWheelCircumference = 2.096; // m, https://bicyclewheelcircumference.com/
		
		/// <summary>
		/// With double.Epsilon as the minimum, 0 and negative values are rejected while any
		/// positive value passes.
		/// </summary>
		public const double MinUserWeight = double.Epsilon;
		public const double MinBikeWeight = double.Epsilon;
		public const double MinWheelCircumference = double.Epsilon;

		public const double ComparisionTolerance = 0.00001;

		private static DeviceEnvironment instance;
		private static IEventAggregator messenger;
		
		private double bikeWeight;

		private double userWeight;

		private double wheelCircumference;

		public static DeviceEnvironment GetInstance()
		{
			if (instance == null)
			{
				// The messenger is fetched before the constructor runs because the constructor's
				// property sets publish through it.
				messenger = IoC.Get<IEventAggregator>();
				instance = new DeviceEnvironment();
			}
			return instance;
		}

		public double UserWeight
		{
			get => userWeight;
			set
			{
				if (value < MinUserWeight)
				{
					throw new ArgumentOutOfRangeException(nameof(userWeight), value,
						$"Value must be bigger then {MinUserWeight}");
				}
				// Changes under 0.00001, e.g. 75 to 75.000005, are ignored and publish nothing.
				if(Math.Abs(value - userWeight) < ComparisionTolerance)
					return;

				userWeight = value;
				messenger.PublishOnCurrentThread(new DeviceEnvironmentChangedMessage());
			}
		}

		public double BikeWeight
		{
			get => bikeWeight;
			set
			{
				if (value < MinBikeWeight)
				{
					throw new ArgumentOutOfRangeException(nameof(BikeWeight), value,
						$"Value must be bigger then {MinBikeWeight}");
				}

				if (Math.Abs(value - bikeWeight) < ComparisionTolerance)
					return;

				bikeWeight = value;
				messenger.PublishOnCurrentThread(new DeviceEnvironmentChangedMessage());
			}
		}

		public double WheelCircumference
		{
			get => wheelCircumference;
			set
			{
				if (value < MinWheelCircumference)
				{
					throw new ArgumentOutOfRangeException(nameof(WheelCircumference), value,
						$"Value must be bigger then {MinWheelCircumference}");
				}
				
				if (Math.Abs(value - wheelCircumference) < ComparisionTolerance)
					return;

				wheelCircumference = value;
				messenger.PublishOnCurrentThread(new DeviceEnvironmentChangedMessage());
			}
		}

		/// <summary>
		/// With the defaults this is 75 + 10 = 85.
		/// </summary>
		public double TotalWeight => UserWeight + BikeWeight;

		/// <summary>
		/// Wind speed and both coefficients are fixed at their defaults by the constructor and have
		/// no setter.
		/// </summary>
		public double WindSpeed { get; }

		public double WindResistanceCoefficient { get; }

		public double RollingResistanceCoefficient { get; }
		
		private DeviceEnvironment()
		{
			// The fields start at 0, so each of these sets is a real change and publishes a
			// message.
			BikeWeight = DefaultBikeWeight;
			UserWeight = DefaultUserWeight;
			WheelCircumference = DefaultWheelCircumference;
			WindSpeed = DefaultWindSpeed;
			WindResistanceCoefficient = DefaultWindResistanceCoefficient;
			RollingResistanceCoefficient = DefaultRollingResistanceCoefficient;
		}
	}
}
