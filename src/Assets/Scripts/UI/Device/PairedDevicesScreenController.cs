/*
 * Keeps a paired-devices screen's per-source views in step with the bike manager's current
 * devices, and opens the scan screen for a chosen source. Views are registered by source type
 * through AddView. Update polls each source type roughly every half second and fills the matching
 * view with name, connection status, signal strength, change-button text and the current reading.
 * ShowScanScreen records an analytics click and pushes a scan screen set to that type; OnClose
 * sends the collected analytics and updates crash reports.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.UI.Device;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.Device.PlatformSpecific;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Device
{
	public class PairedDevicesScreenController : BaseScreenController
	{
		/// <summary>
		/// One view per source type. Dictionary.Add throws if the same type is registered twice,
		/// and types that were never registered are skipped by Update.
		/// </summary>
		private readonly Dictionary<DeviceSourceType, DeviceSourceViewBase> deviceSourceViews = new Dictionary<DeviceSourceType, DeviceSourceViewBase>();

		private readonly DevicesScreenAnalytics analytics = new DevicesScreenAnalytics();

		private BikeManager bikeManager;

		private UnitSystem userUnitSystem;

		/// <summary>
		/// Clock time of the last refresh pass, so views are rebuilt about twice a second rather
		/// than every frame.
		/// </summary>
		private TimeSpan updateTimestamp;

		protected override void Awake()
		{
			base.Awake();
			SetCrashHandlerScreenName("paired_devices");
			bikeManager = IoC.Get<BikeManager>();
			// Read once at Awake, so a unit change made while the screen is open is not reflected
			// until it is recreated.
			userUnitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
			this.AddComponent<DeviceAdapterStatusController>();
		}

		protected void Update()
		{
			if (Clock.SecondsSince(updateTimestamp) > 0.5)
			{
				Update(DeviceSourceType.Power, SydenorAttribute.Power);
				Update(DeviceSourceType.Speed, SydenorAttribute.Speed);
				Update(DeviceSourceType.Cadence, SydenorAttribute.Cadence);
				Update(DeviceSourceType.HeartRate, SydenorAttribute.HeartRate);
				// Controllable has no attribute of its own, so None is passed through to the value
				// lookup.
				Update(DeviceSourceType.Controllable, SydenorAttribute.None);
				updateTimestamp = Clock.Now;
			}
		}

		public void AddView(DeviceSourceType type, DeviceSourceViewBase view)
		{
			deviceSourceViews.Add(type, view);
		}

		public void ShowScanScreen(DeviceSourceType type)
		{
			// Device changes are refused while the simulator is in use; callers must check
			// UseSimulator first or handle the exception.
			if (bikeManager.UseSimulator)
			{
				throw new InvalidOperationException("Cannot change device while in demo mode");
			}
			// Speed has no case here, so opening its scan screen records no click.
			switch (type)
			{
			case DeviceSourceType.Cadence:
				analytics.CadenceSourceClick();
				break;
			case DeviceSourceType.Power:
				analytics.PowerSourceClick();
				break;
			case DeviceSourceType.HeartRate:
				analytics.HeartRateSourceClick();
				break;
			case DeviceSourceType.Controllable:
				analytics.ControllableSourceClick();
				break;
			}
			// The generic arguments pick the platform-specific subclass of ScanDevicesScreenBase
			// to create.
			ScanDevicesScreenBase scanDevicesScreenBase = UIScreen.CreateScreen<ScanDevicesScreenBase, ScanDevicesScreenDesktop, ScanDevicesScreenMobile, ScanDevicesScreenDesktop>();
			// Must run before the scan list controller's Start, because
			// ScanListViewController.SetSourceType throws once its view is attached.
			scanDevicesScreenBase.Controller.SetSourceType(type);
			base.ScreensController.Push(scanDevicesScreenBase);
		}

		public override void OnClose()
		{
			base.OnClose();
			// Clicks collected while the screen was open are sent in one batch here.
			analytics.Send();
			bikeManager.UpdateCrashReports();
		}

		private void Update(DeviceSourceType type, SydenorAttribute attribute)
		{
			DeviceSourceViewBase deviceSourceViewBase = deviceSourceViews.GetValueOrDefault(type);
			if (!(deviceSourceViewBase == null))
			{
				// Speed views only get their connection status reset to null and never show a name
				// or value.
				if (type == DeviceSourceType.Speed)
				{
					deviceSourceViewBase.SetConnectionStatus(null);
					return;
				}
				object device = bikeManager.GetDevice(type);
				// GetDevice returns an object: null clears the view, a ResistanceController is
				// shown through its wrapped Device, and any other type is logged and cleared.
				switch (device)
				{
				case null:
					deviceSourceViewBase.Clear();
					return;
				case BaseDevice baseDevice:
					UpdateBaseDeviceCommonInfo(deviceSourceViewBase, baseDevice);
					break;
				case ResistanceController resistanceController:
					UpdateBaseDeviceCommonInfo(deviceSourceViewBase, resistanceController.Device);
					break;
				default:
					log.Warn($"Unknown device {"obj"} of {device.GetType()}");
					deviceSourceViewBase.Clear();
					return;
				}
				// Only sample sources show a reading: a null sample blanks value and unit, NaN
				// shows "N/A" with the unit, anything else is formatted in the user's unit system.
				if (device is ISampleSource sampleSource)
				{
					TrainingSample trainingSample = sampleSource.CurrentValue(attribute);
					if (trainingSample == null)
					{
						deviceSourceViewBase.SetValueUnits(null, null);
					}
					else if (double.IsNaN(trainingSample.Value))
					{
						deviceSourceViewBase.SetValueUnits("N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
					}
					else
					{
						deviceSourceViewBase.SetValueUnits(attribute.ToUiAttribute().FormatAttributeParts(trainingSample.Value, userUnitSystem));
					}
				}
			}
		}

		private void UpdateBaseDeviceCommonInfo(DeviceSourceViewBase view, BaseDevice baseDevice)
		{
			view.SetName(baseDevice.Name);
			view.SetConnectionStatus(baseDevice.ConnectionStatus);
			view.SetSignalStrength(baseDevice.SignalStrength);
			view.SetConnectButton(I18n.Settings.Get("devicesChangeButton"));
		}
	}
}
