/*
 * Parses the two-byte CSC feature payload into flags and reports whether wheel (speed) and crank
 * (cadence) revolution data are supported. Null data or a wrong length throws ArgumentException.
 * When debug logging and the BLE adapter debug setting are both on, each supported feature is
 * logged.
 */
#define NLOG_ALL
using System;
using AiUnity.NLog.Core;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Csc
{
	public class FeatureValue : SuccessOnlyCharacteristicValue
	{
		private static readonly NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

		/// <summary>
		/// Evaluated once, when the type is initialised, so later changes to either setting are not
		/// seen.
		/// </summary>
		private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

		private readonly FeatureFlags flags;

		public bool SupportsSpeed
		{
			get { return flags.HasFlag(FeatureFlags.WheelRevolution); }
		}

		public bool SupportsCadence
		{
			get { return flags.HasFlag(FeatureFlags.CrankRevolution); }
		}

		public FeatureValue(byte[] data)
			: base(BleApi.Characteristics.CscFeature, data)
		{
			if (data == null || data.Length != 2)
			{
				throw new ArgumentException("Invalid data for " + Id.ToLogString() +
				                            " " + data?.ToHexString() + ".", nameof(data));
			}

			flags = (FeatureFlags) BitConvertHelper.ToUInt16(data, 0);

			if (debug)
			{
				if (flags.HasFlag(FeatureFlags.WheelRevolution))
				{
					log.Debug("Supports wheel revolution");
				}

				if (flags.HasFlag(FeatureFlags.CrankRevolution))
				{
					log.Debug("Supports crank revolution");
				}

				if (flags.HasFlag(FeatureFlags.MultipleLocation))
				{
					log.Debug("Supports multiple location");
				}
			}
		}
	}
}
