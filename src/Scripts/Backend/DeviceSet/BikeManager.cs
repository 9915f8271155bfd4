/*
 * Keeps a user's bike configuration and its live device set in step with the device adapter and
 * the shared device environment. The constructor and the UseSimulator setter both go through
 * ResetDeviceAdapter. That method resets the adapter, picks a simulator or normal DAO, rebuilds
 * DeviceSet from stored bike data and pushes bike weight and wheel circumference into the
 * environment. Source and controller changes write into DeviceSet, and UpdateBikeDeviceSet then
 * saves a snapshot of it through ChangeBikeDataIf. Aggregator messages update the user weight or
 * resave the set; after Dispose, public setters throw while handlers only log.
 */
using System;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet.Simulator;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.DeviceSet
{
	public class BikeManager : IDisposable,
		IHandle<UserRefreshedMessage>,
		IHandle<UserDataChangedMessage>,
		IHandle<DeviceInfoChangedMessage>
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();
		/// <summary>
		/// Evaluated once when the class loads, so turning debug logging on later does not enable
		/// these messages.
		/// </summary>
		private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugDeviceAdapter;
		
		private readonly int userId;

		private readonly IEventAggregator messenger;

		/// <summary>
		/// Replaced on every ResetDeviceAdapter; all bike data reads and saves go through whichever
		/// DAO is current.
		/// </summary>
		private IBikeDao bikeDao;

		private bool useSimulator;

		private readonly DeviceEnvironment settings;

		public BikeManager(int userId, DeviceEnvironment settings = null,
			MainDeviceAdapter deviceAdapter = null)
		{
			this.userId = userId;
			this.settings = settings ?? DeviceEnvironment.GetInstance();
			// Seeds the environment with the current user's weight; later changes arrive through
			// the user messages handled below.
			this.settings.UserWeight = IoC.Get<IUserManager>().GetUser().Weight;
			DeviceAdapter = deviceAdapter ?? IoC.Get<MainDeviceAdapter>();
			messenger = IoC.Get<IEventAggregator>();
			// Dispose is the only place that unsubscribes.
			messenger.SubscribeBeginOnUIThread(this);
			// Clearing useSimulator before the reset means the manager always starts on the normal
			// DAO; UseSimulator can switch it later.
			ResetDeviceAdapter(useSimulator = false);
		}

		public bool UseSimulator
		{
			get => useSimulator;
			set
			{
				CheckDisposed();
				// Setting the current value is a no-op, so the adapter and device set are not
				// reset needlessly.
				if (useSimulator == value)
				{
					return;
				}
				ResetDeviceAdapter(value);
			}
		}

		public BikeData BikeData
		{
			get
			{
				// Each read goes back to the DAO rather than a cached copy, so edits only persist
				// once saved through ChangeBikeDataIf.
				BikeData bikeData = bikeDao.LoadBike();
				if (bikeData == null)
				{
					if (debug)
					{
						log.Debug("Using default bike");
					}
					bikeData = BikeData.DefaultBikeData;
				}
				return bikeData;
			}
		}

		public BikeDeviceSet DeviceSet { get; private set; }

		public MainDeviceAdapter DeviceAdapter { get; }

		/// <summary>
		/// Each case checks the new source against the attribute its slot needs and only writes and
		/// saves when it differs from the current source; passing null clears a filled slot.
		/// </summary>
		public void SetSource(DeviceSourceType type, ISampleSourceSerializable source)
		{
			CheckDisposed();
			switch (type)
			{
				case DeviceSourceType.Power:
					if (CheckSetSource(source, DeviceSet.PowerSource, SydenorAttribute.Power))
					{
						SetPowerSource(source);
					}
					break;
				case DeviceSourceType.HeartRate:
					if (CheckSetSource(source, DeviceSet.HeartRateSource, SydenorAttribute.HeartRate))
					{
						SetHeartRateSource(source);
					}
					break;
				case DeviceSourceType.Cadence:
					if (CheckSetSource(source, DeviceSet.CadenceSource, SydenorAttribute.Cadence))
					{
						SetCadenceSource(source);
					}
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		public void SetControllable(ResistanceController source)
		{
			CheckDisposed();
			// Compares by the devices' DeviceInfo, not the controller objects, so a controller for
			// equal device info counts as no change.
			if (CheckSetControllable(source?.Device?.DeviceInfo, DeviceSet.ResistanceController?.Device?.DeviceInfo))
			{
				SetControllableInternal(source);
			}
		}

		public bool IsDisposed { get; private set; }

		public void ReleaseRemovedDevices()
		{
			var all = DeviceAdapter.GetDevices();
			var used = DeviceSet.SourceDevices;
			// Every adapter device whose address is not among the device set's source devices is
			// released from the adapter.
			var toRelease = all.ExceptBy(used, device => device.Address);
			foreach (BaseDevice baseDevice in toRelease)
			{
				DeviceAdapter.ReleaseDevice(baseDevice);
			}
			if (debug)
			{
				log.Debug(string.Format("Devices connected: {0}", DeviceAdapter.GetDevices().Count()));
			}
		}

		/// <summary>
		/// changeFunc edits the freshly loaded data and returns whether it changed anything; only
		/// on true is the data saved and its weight and wheel circumference copied into the
		/// environment.
		/// </summary>
		public void ChangeBikeDataIf(Func<BikeData, bool> changeFunc)
		{
			BikeData bikeData = BikeData;
			if (changeFunc(bikeData))
			{
				if (debug)
				{
					log.Debug("Bike data changed:\n" + JSON.ToJSON(bikeData));
				}
				bikeDao.SaveBike(bikeData);
				UpdateSetting(bikeData);
			}
		}

		private void UpdateSetting(BikeData data)
		{
			// The environment setters throw for values below double.Epsilon, such as a stored
			// wheel circumference of 0; this is logged so a bad record does not break saving or
			// resetting.
			try
			{
				settings.BikeWeight = data.Weight;
				settings.WheelCircumference = data.WheelCircumference;
			}
			catch (Exception e)
			{
				log.Error(e, "Unable to update DeviceEnvironment with BikeData");
			}
		}
		
		public void Handle(UserRefreshedMessage message)
		{
			if (IsDisposed)
			{
				log.Warn($"{GetType().Name} disposed, but IHandle got called");
			}
			else
			{
				HandleUserDataChange(message.User);
			}
		}
		
		public void Handle(UserDataChangedMessage message)
		{
			if (IsDisposed)
			{
				log.Warn($"{GetType().Name} disposed, but IHandle got called");
			}
			else
			{
				HandleUserDataChange(message.Data);
			}
		}
		
		/// <summary>
		/// Resaves only when the changed device's address appears in the stored bike device set;
		/// info changes of other devices are ignored.
		/// </summary>
		public void Handle(DeviceInfoChangedMessage message)
		{
			if (IsDisposed)
			{
				log.Warn($"{GetType().Name} disposed, but IHandle got called");
			}
			else if(BikeData.BikeDeviceSet?.Devices?.Any(d=> d.Address.Equals(message.DeviceInfo.Address)) == true)
			{
				UpdateBikeDeviceSet();
			}
		}
		
		/// <summary>
		/// After this, methods that call CheckDisposed throw, while the message handlers only log a
		/// warning.
		/// </summary>
		public void Dispose()
		{
			messenger.Unsubscribe(this);
			IsDisposed = true;
		}

		/// <summary>
		/// Returns true when the slot should change. A source lacking the slot's attribute throws;
		/// both null returns false; otherwise true when the two differ, so setting null on an empty
		/// cadence slot saves nothing.
		/// </summary>
		private static bool CheckSetSource(ISampleSourceSerializable newSource, ISampleSourceSerializable currentSource, SydenorAttribute requiredAttribute)
		{
			if (newSource != null && !newSource.SupportedAttributes.Contains(requiredAttribute))
			{
				throw new ArgumentException($"{nameof(newSource)} must contain {requiredAttribute}");
			}
			if (newSource == null && currentSource == null)
			{
				return false;
			}
			return !Equals(newSource, currentSource);
		}

		private static bool CheckSetControllable(DeviceInfo newSource, DeviceInfo currentSource)
		{
			if (newSource == null && currentSource == null)
			{
				return false;
			}
			return !Equals(newSource, currentSource);
		}

		private void SetPowerSource(ISampleSourceSerializable source)
		{
			DeviceSet.PowerSource = source;
			UpdateBikeDeviceSet();
		}

		private void SetHeartRateSource(ISampleSourceSerializable source)
		{
			DeviceSet.HeartRateSource = source;
			UpdateBikeDeviceSet();
		}

		private void SetCadenceSource(ISampleSourceSerializable source)
		{
			DeviceSet.CadenceSource = source;
			UpdateBikeDeviceSet();
		}

		private void SetControllableInternal(ResistanceController source)
		{
			DeviceSet.ResistanceController = source;
			UpdateBikeDeviceSet();
		}

		private void ResetDeviceAdapter(bool setSimulator)
		{
			if (debug)
			{
				log.Debug(string.Format("{0} Setting use simulator: {1}", nameof(BikeManager), setSimulator));
			}
			useSimulator = setSimulator;
			// Resetting releases every adapter device first, so the new set is built against an
			// empty adapter.
			DeviceAdapter.Reset();
			DeviceAdapter.UseSimulator = useSimulator;
			// The DAO must be swapped before BikeData is read below, as those reads come from the
			// chosen store.
			bikeDao = (setSimulator ? new SimulatorBikeDao(userId) : (IBikeDao)new BikeDao(userId));
			// A null from the factory falls back to an empty BikeDeviceSet.
			DeviceSet = (BikeDeviceSet)SampleSourceFactory.CreateSource(BikeData.BikeDeviceSet, DeviceAdapter) ?? new BikeDeviceSet();
			UpdateSetting(BikeData);
			if (debug)
			{
				log.Debug(string.Format("{0} Done setting use simulator: {1}", nameof(BikeManager), setSimulator));
			}
		}

		private void UpdateBikeDeviceSet()
		{
			// The lambda always returns true, so every call saves a fresh snapshot of DeviceSet.
			ChangeBikeDataIf((data) =>
			{
				data.BikeDeviceSet = BikeDeviceSetData.From(DeviceSet);
				return true;
			});
		}
		
		private void HandleUserDataChange(UserData user)
		{
			// Differences under 0.00001, e.g. 75.000001 against 75, are skipped, the same
			// tolerance the environment setter applies.
			if (Math.Abs(settings.UserWeight - user.Weight) < 0.00001)
			{
				if(debug) 
					log.Debug($"User data changed, Weight value not changed.");
				return;
			}
			// A weight such as 0 makes the setter throw; it is logged and the previous weight
			// stays.
			try
			{
				settings.UserWeight = user.Weight;
				if(debug)
					log.Debug("User data changed, updating device environment: " + $"{nameof(settings.UserWeight)} = {settings.UserWeight}");
			}
			catch (Exception e)
			{
				log.Error(e, "Unable to update DeviceEnvironment");
			}
		}
		
		private void CheckDisposed()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}
	}
}
