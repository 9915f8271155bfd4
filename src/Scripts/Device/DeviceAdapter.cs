/*
 * Shared base for single-interface device adapters: tracks discovered device info and created
 * devices, both keyed by address, and manages scanning, release and disposal. Subclasses supply
 * the interface, state, device creation and the actual scan start and stop. StartScan clears
 * discovery and re-announces already created devices, and Reset stops scanning and releases every
 * device. Most public operations throw once the state is Disposed.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device
{
	public abstract class DeviceAdapter : IDeviceAdapter
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();

		protected readonly Dictionary<string, DeviceInfo> DiscoveredDevicesInternal = new();

		/// <summary>
		/// IsDeviceCreated and ReleaseDevice look devices up by the same address key.
		/// </summary>
		protected Dictionary<string, BaseDevice> DevicesInternal = new();
		protected readonly IEventAggregator messenger;

		protected DeviceAdapter(IDeviceEnvironment settings)
		{
			messenger = IoC.Get<IEventAggregator>();
			EnvironmentSettings = settings;
		}

		private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;

		public IEnumerable<ConnectionInterface> Interfaces => new[] { Interface };

		public bool IsScanning { get; private set; }

		protected abstract ConnectionInterface Interface { get; }

		public abstract DeviceAdapterState State { get; protected set; }

		public virtual bool IsDisposed => State == DeviceAdapterState.Disposed;

		public virtual void Reset()
		{
			CheckDisposed();
			if (debug)
			{
				log.Debug(GetType().Name + " resetting!");
			}
			StopScan();
			DiscoveredDevicesInternal.Clear();
			foreach (BaseDevice baseDevice in DevicesInternal.Values)
			{
				baseDevice.Release();
			}
			DevicesInternal.Clear();
			if (debug)
			{
				log.Debug(GetType().Name + " reset!");
			}
		}

		public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
		{
			// Any interface other than this adapter's own reports Unavailable.
			return connectionInterface.Equals(Interface) ? State : DeviceAdapterState.Unavailable;
		}

		public bool StartScan()
		{
			CheckDisposed();
			// Not being On returns false rather than throwing, whereas starting again while
			// scanning throws.
			if (State != DeviceAdapterState.On)
			{
				if (debug)
				{
					log.Debug($"Adapter {GetType().Name} is not ready! Current state {State}");
				}
				return false;
			}
			if (IsScanning)
			{
				if (debug)
				{
					log.Debug("Scan " + GetType().Name + " in progress!");
				}
				throw new InvalidOperationException("For now we do not support starting scan multiple times");
			}
			if (debug)
			{
				log.Debug("Scan " + GetType().Name + " starting!");
			}
			// Discovery is cleared, so already created devices are published again as discovered
			// for listeners of the new scan.
			DiscoveredDevicesInternal.Clear();
			foreach (BaseDevice baseDevice in DevicesInternal.Values)
			{
				if (debug)
				{
					log.Debug(GetType().Name + " Adding already connected device: " + baseDevice.DeviceInfo.DebugString());
				}
				PublishDiscoveredDeviceMessage(baseDevice.DeviceInfo);
			}
			// IsScanning follows the subclass result, so a failed start leaves it false.
			return IsScanning = StartScanInternal();
		}

		public void StopScan()
		{
			CheckDisposed();
			if (!IsScanning)
			{
				return;
			}
			if (debug)
			{
				log.Debug("Scan " + GetType().Name + " stopping!");
			}
			// The flag is cleared before StopScanInternal runs.
			IsScanning = false;
			StopScanInternal();
		}

		protected abstract bool StartScanInternal();

		protected abstract void StopScanInternal();

		public abstract BaseDevice CreateDevice(DeviceInfo deviceInfo);

		protected void PublishDiscoveredDeviceMessage(DeviceInfo info)
		{
			messenger.PublishOnCurrentThread(new DeviceDiscoveredMessage(info));
		}

		public bool IsDeviceCreated(DeviceInfo deviceInfo)
		{
			return DevicesInternal.ContainsKey(deviceInfo.Address);
		}

		public virtual bool ReleaseDevice(BaseDevice device)
		{
			CheckDisposed();
			if (DevicesInternal.ContainsKey(device.Address))
			{
				// A failure in Release is logged and the device is still removed from the map.
				try
				{
					device.Release();
				}
				catch (Exception exception)
				{
					log.Warn(exception, "Exception releasing device");
				}
				return DevicesInternal.Remove(device.Address);
			}
			return false;
		}

		public IEnumerable<BaseDevice> GetDevices()
		{
			// Returns the dictionary's live Values view, not a copy, so it reflects later
			// additions and removals.
			return DevicesInternal.Values;
		}

		public void Dispose()
		{
			// Repeat calls return early; State becomes Disposed only after DisposeInternal
			// returns.
			if (State == DeviceAdapterState.Disposed)
			{
				return;
			}
			DisposeInternal();
			GC.SuppressFinalize(this);
			State = DeviceAdapterState.Disposed;
		}

		protected abstract void DisposeInternal();

		public abstract SignalStrength SignalStrength(string deviceAddress);

		protected virtual void CheckDisposed()
		{
			if (State == DeviceAdapterState.Disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}

		protected IDeviceEnvironment EnvironmentSettings { get; }
	}
}
