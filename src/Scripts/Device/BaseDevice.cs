/*
 * Base for every device: holds its DeviceInfo, connection status, hardware data and a sample
 * event, and acts as a sample source made only of itself. Connection status and DeviceInfo changes
 * are published on the event aggregator so listeners such as BikeManager can react. Release,
 * called by the adapter, drops all sample handlers and marks the device released.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
	public abstract class BaseDevice : ISampleSourceSerializable, IDeviceCommandProcessor
	{
		protected PeldaRia.Utils.WeakEvent<EventHandler<TrainingSample>> sampleChanged = new
			PeldaRia.Utils.WeakEvent<EventHandler<TrainingSample>>();

		private DeviceConnectionStatus connectionStatus = DeviceConnectionStatus.Disconnected;

		private DeviceInfo deviceInfo;

		protected BaseDevice(DeviceInfo info, IDeviceEnvironment settings)
		{
			deviceInfo = info;
			Settings = settings;
			// A lone device reports itself as its only source device.
			SourceDevices = new[] { this };
			Messenger = IoC.Get<IEventAggregator>();
		}

		public event EventHandler<TrainingSample> SampleChanged
		{
			add { sampleChanged += value; }
			remove { sampleChanged -= value; }
		}

		public virtual IEnumerable<SydenorAttribute> SupportedAttributes => DeviceInfo.SupportedAttributes;
		public abstract IEnumerable<TrainingSample> CurrentValues { get; }

		public IEnumerable<BaseDevice> SourceDevices { get; }

		public virtual SampleSourceType Type => SampleSourceType.SimpleDevice;

		public DeviceHwData DeviceHwData { get; } = new DeviceHwData();

		public abstract TrainingSample CurrentValue(SydenorAttribute attribute);

		public virtual SampleSourceData ToData()
		{
			return SampleSourceData.From(this);
		}

		public abstract CommandType SupportedCommands { get; }

		private IEventAggregator Messenger { get; }

		public bool SupportsCommands(CommandType flags)
		{
			// HasFlag is true only when every requested flag is supported; asking for no flags
			// returns true.
			return SupportedCommands.HasFlag(flags);
		}

		public virtual bool SendCommand(Command command)
		{
			return false;
		}

		public SignalStrength SignalStrength { get; internal set; }

		protected internal virtual void Release()
		{
			sampleChanged.RemoveAllHandlers();
			ConnectionStatus = DeviceConnectionStatus.Released;
		}

		public DeviceConnectionStatus ConnectionStatus
		{
			get => connectionStatus;
			protected set
			{
				// Publishes only on an actual change, so setting the same status again sends
				// nothing.
				if (connectionStatus == value)
				{
					return;
				}
				connectionStatus = value;
				Messenger?.PublishOnCurrentThread(new DeviceConnectionStatusChangedMessage(this));
			}
		}

		public bool IsConnected => connectionStatus == DeviceConnectionStatus.Connected;

		public DeviceInfo DeviceInfo
		{
			get => deviceInfo;
			protected set
			{
				// Null is rejected; any other assignment publishes DeviceInfoChangedMessage, even
				// when equal to the old info.
				deviceInfo = value ?? throw new ArgumentNullException(nameof(DeviceInfo),
					"Value assigned to DeviceInfo can not be null");
				Messenger?.PublishOnCurrentThread(new DeviceInfoChangedMessage(deviceInfo));
			}
		}

		public string Name => DeviceInfo.Name;

		public string Address => DeviceInfo.Address;

		protected IDeviceEnvironment Settings { get; }
	}
}
