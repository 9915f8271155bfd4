/*
 * Abstract overlay screen for picking a device for one source type. It has a title bar, then a
 * scan list left of centre and a selected-device panel right of centre. Awake attaches the
 * controller. Initialize hands the list's and panel's controllers to it and routes calibration and
 * debug navigation through it. Subclasses supply the panel view and refresh navigation. The
 * connecting indicator is created on first layout and shown with its cancel action wired to the
 * controller.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
	public abstract class ScanDevicesScreenBase : OverlayScreen
	{
		private const int BottomInset = 45;

		protected UIWaitingIndicatorView connectingIndicator;

		protected DevicesTitleView TitleView;

		protected SelectedDeviceViewBase SelectedDeviceView;

		protected ScanListView ScannedDevicesListView;

		public ScanDevicesScreenController Controller { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			// Added in Awake so the controller exists when Initialize assigns its child
			// controllers.
			Controller = this.AddComponent<ScanDevicesScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			CloseOnEscape = true;
			TitleView = UIRect.Create<DevicesTitleView>(base.transform, "TitleView");
			TitleView.SetTitle(I18n.Settings.Get("devicesScanScreenTitle"));
			TitleView.CloseButtonAction = Close;
			ScannedDevicesListView = UIRect.Create<ScanListView>(base.transform, "ScannedDevicesListView");
			ScannedDevicesListView.SetCornerRadius(16f);
			ScannedDevicesListView.MaskChildren = true;
			ScannedDevicesListView.BackgroundColor = Colors.White;
			// These assignments must precede the controller's Start, which subscribes to events on
			// both child controllers.
			Controller.ScanListViewController = ScannedDevicesListView.Controller;
			SelectedDeviceView = CreateSelectedDeviceView();
			SelectedDeviceView.name = "SelectedDeviceView";
			// Disconnecting from the panel closes the whole scan screen.
			SelectedDeviceView.DisconnectButtonAction = Close;
			Controller.SelectedDeviceViewController = SelectedDeviceView.Controller;
			SelectedDeviceView.Controller.ShowCalibrationScreenAction = Controller.NavigateToCalibrationScreen;
			SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			TitleView.Width = base.Width;
			// Both panels are 447 wide and as tall as the screen minus the title and a 45-unit
			// bottom margin, e.g. 800 high with an 80 title gives 675.
			Vector2 vector = new Vector2(447f, base.Height - TitleView.Height - 45f);
			ScannedDevicesListView.Size = vector;
			SelectedDeviceView.Size = vector;
			// The two panels leave a 20-unit gap centred on the screen's midline.
			ScannedDevicesListView.Right = base.Width * 0.5f - 10f;
			ScannedDevicesListView.Top = TitleView.Height;
			SelectedDeviceView.Left = base.Width * 0.5f + 10f;
			SelectedDeviceView.Top = TitleView.Height;
			// Created on the first layout pass; ShowConnectingProgress relies on this having run.
			if (connectingIndicator == null)
			{
				connectingIndicator = UIRect.Create<UIWaitingIndicatorView>(base.transform);
			}
			connectingIndicator.SetTarget(this);
		}

		public virtual void ShowConnectingProgress(bool connecting)
		{
			if (connecting)
			{
				connectingIndicator.Show(Controller.CancelConnectingToDevice);
				connectingIndicator.SetLabel(I18n.Settings.Get("devicesConnecting"));
				// The cancel button takes selection so it has input focus while connecting.
				connectingIndicator.cancelButton.ButtonComponent.Select();
			}
			else
			{
				connectingIndicator.Hide();
			}
		}

		public abstract SelectedDeviceViewBase CreateSelectedDeviceView();

		public abstract void UpdateNavigation();
	}
}
