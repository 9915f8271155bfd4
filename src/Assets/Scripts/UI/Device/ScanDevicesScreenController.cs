/*
 * Coordinates a scan screen's device list and selected-device panel. The source type is passed to
 * both child controllers, which must be assigned first. Start subscribes to two events. A change
 * of connecting device toggles the screen's connecting indicator and tells the panel about the
 * pending device. "Display all sensors" lifts the list filter and refreshes navigation.
 * Calibration and debug screens for a device are pushed from here.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Device
{
	public class ScanDevicesScreenController : BaseScreenController
	{
		private DeviceSourceType type;

		private BikeManager bikeManager;

		private ScanDevicesScreenBase scanScreen;

		public ScanListViewController ScanListViewController { get; set; }

		public SelectedDeviceViewController SelectedDeviceViewController { get; set; }

		protected override void Awake()
		{
			base.Awake();
			SetCrashHandlerScreenName("scan_devices");
			bikeManager = IoC.Get<BikeManager>();
		}

		public void SetSourceType(DeviceSourceType value)
		{
			// Both child controllers must already be set, and the list's view not yet started, or
			// ScanListViewController throws.
			type = value;
			ScanListViewController.SetSourceType(type);
			SelectedDeviceViewController.SetSourceType(type);
		}

		public void NavigateToCalibrationScreen(BaseDevice device)
		{
			CalibrationScreen calibrationScreen = UIRect.Create<CalibrationScreen>(null);
			calibrationScreen.Controller.SetDevice(device);
			base.ScreensController.Push(calibrationScreen);
		}

		public void NavigateToDebugScreen(BaseDevice device)
		{
			DebugScreen debugScreen = UIRect.Create<DebugScreen>(null);
			debugScreen.Controller.SetDevice(device);
			base.ScreensController.Push(debugScreen);
		}

		protected override void Start()
		{
			base.Start();
			// Looked up in Start, so the event handlers below assume Start has run.
			scanScreen = this.GetScreen<ScanDevicesScreenBase>();
			ScanListViewController.OnConnectingDeviceChanged += ScanListViewController_OnConnectingDeviceChanged;
			SelectedDeviceViewController.OnDisplayAllSensorsClick += SelectedDeviceViewController_OnDisplayAllSensorsClick;
		}

		private void SelectedDeviceViewController_OnDisplayAllSensorsClick()
		{
			ScanListViewController.ShowAllDevices();
			scanScreen.UpdateNavigation();
		}

		private void ScanListViewController_OnConnectingDeviceChanged(BaseDevice pendingDevice)
		{
			// A non-null device means a connection attempt is under way; null means it finished or
			// was cancelled.
			scanScreen.ShowConnectingProgress(pendingDevice != null);
			SelectedDeviceViewController.SetPendingConnectionDevice(pendingDevice);
		}

		public void CancelConnectingToDevice()
		{
			// The list controller's cancel also raises OnConnectingDeviceChanged(null), which
			// hides the indicator again and clears the panel's pending device.
			scanScreen.ShowConnectingProgress(connecting: false);
			ScanListViewController.CancelConnectingToDevice();
		}

		public override void OnClose()
		{
			base.OnClose();
			bikeManager.UpdateCrashReports();
		}
	}
}
