/*
 * Runs device scanning for one source type and keeps the scan list and connection attempts in step
 * with it. Start gives the view its type and starts the scan; OnDestroy stops it. Discovery and
 * info-change messages update a listed device in place or add a new one. While the filter is on,
 * devices of other types are held in ignoredDevices until ShowAllDevices. Selecting a row creates
 * a device: a connected one becomes the source at once, otherwise it is held as pending. Status
 * messages then resolve the attempt, setting the source or showing a warning and reselecting the
 * current source.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Device
{
	public class ScanListViewController : ViewController, IHandle<DeviceDiscoveredMessage>, IHandle, IHandle<DeviceConnectionStatusChangedMessage>, IHandle<DeviceInfoChangedMessage>
	{
		/// <summary>
		/// Devices hidden by the type filter; a set, so repeated discovery of the same device adds
		/// it once.
		/// </summary>
		private readonly ISet<DeviceInfo> ignoredDevices = new HashSet<DeviceInfo>();

		/// <summary>
		/// True until ShowAllDevices, after which it stays false.
		/// </summary>
		private bool applyDeviceFilter = true;

		private BikeManager bikeManager;

		private ScanListView view;

		private DeviceSourceType type;

		private TimeSpan updateVisibleItemsTimestamp;

		private UIFlashMessage flashMessage;

		/// <summary>
		/// Device chosen but not yet connected; while set, new rows do not reselect the current
		/// source.
		/// </summary>
		private BaseDevice pendingConnectionDevice;

		/// <summary>
		/// Null until Start attaches the view; the cast assumes ScanListView.SetSourceType
		/// installed a ScannedDevicesDataSource.
		/// </summary>
		private IList<DeviceInfo> data
		{
			get
			{
				if (!(view == null))
				{
					return ((ScannedDevicesDataSource)view.DataSource).Data;
				}
				return null;
			}
		}

		public event Action<BaseDevice> OnConnectingDeviceChanged;

		protected override void Awake()
		{
			base.Awake();
			// Subscribed before Start, so messages can arrive with no view yet;
			// UpdateDiscoveredDevices guards that case.
			SubscribeEvents();
			bikeManager = IoC.Get<BikeManager>();
		}

		protected override void Start()
		{
			base.Start();
			view = GetComponent<ScanListView>();
			// Passes the stored type on; from here SetSourceType on this controller throws.
			view.SetSourceType(type);
			bikeManager.DeviceAdapter.StartScan();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (flashMessage != null)
			{
				flashMessage.Hide();
			}
			// Drops an unfinished connection attempt and lets the bike manager release devices no
			// longer in use.
			if (pendingConnectionDevice != null)
			{
				pendingConnectionDevice = null;
				bikeManager.ReleaseRemovedDevices();
			}
			// StopScan is skipped once the adapter is disposed.
			if (bikeManager.DeviceAdapter.State != DeviceAdapterState.Disposed)
			{
				bikeManager.DeviceAdapter.StopScan();
			}
		}

		public void ShowAllDevices()
		{
			applyDeviceFilter = false;
			// Each re-added device reloads the list; the set is emptied afterwards.
			foreach (DeviceInfo ignoredDevice in ignoredDevices)
			{
				AddDiscoveredDeviceToList(ignoredDevice);
			}
			ignoredDevices.Clear();
		}

		private void Update()
		{
			// Rows are refreshed about twice a second, which also shows entries replaced in place
			// without a reload.
			if (Clock.SecondsSince(updateVisibleItemsTimestamp) > 0.5)
			{
				view.UpdateVisibleItems();
				updateVisibleItemsTimestamp = Clock.Now;
			}
		}

		public void SetSourceType(DeviceSourceType value)
		{
			if (view != null)
			{
				throw new InvalidOperationException("DeviceSourceType must be set before view is initialized");
			}
			type = value;
		}

		private void AddDiscoveredDeviceToList(DeviceInfo devInfo)
		{
			data.Add(devInfo);
			view.ReloadData();
			// Keeps the current source's row selected as rows are added, unless the user is
			// mid-connection.
			if (pendingConnectionDevice == null)
			{
				SelectSourceTypeDeviceItem();
			}
		}

		public void Handle(DeviceDiscoveredMessage message)
		{
			UpdateDiscoveredDevices(message.DeviceInfo);
		}

		public void Handle(DeviceInfoChangedMessage message)
		{
			UpdateDiscoveredDevices(message.DeviceInfo);
		}

		private void UpdateDiscoveredDevices(DeviceInfo info)
		{
			if (data == null)
			{
				if (!IsDestroyed)
				{
					log.Warn("Got message to handle but view not ready yet");
				}
				return;
			}
			// IndexOf uses DeviceInfo equality; a known device is replaced in place without
			// reloading.
			int num = data.IndexOf(info);
			if (num >= 0)
			{
				data[num] = info;
				return;
			}
			// The filter applies only to new entries; a listed device stays even if its info
			// changes.
			if (applyDeviceFilter)
			{
				if (!info.IsType(type))
				{
					ignoredDevices.Add(info);
					return;
				}
				// A previously ignored device that now matches the type is taken out of the
				// ignored set and listed.
				ignoredDevices.Remove(info);
			}
			AddDiscoveredDeviceToList(info);
		}

		private void SelectSourceTypeDeviceItem()
		{
			object device = bikeManager.GetDevice(type);
			switch (device)
			{
			case null:
				break;
			case BaseDevice baseDevice:
				view.SelectItem(new ListViewPath(0, data.IndexOf(baseDevice.DeviceInfo)));
				break;
			case ResistanceController resistanceController:
				view.SelectItem(new ListViewPath(0, data.IndexOf(resistanceController.Device.DeviceInfo)));
				break;
			default:
				log.Warn($"Unknown device {"obj"} of {device.GetType()}");
				break;
			}
		}

		private bool SetConnectedDeviceAsSource(BaseDevice device)
		{
			try
			{
				// Any other type throws ArgumentOutOfRangeException, which is an ArgumentException
				// and so lands in the catch below.
				switch (type)
				{
				case DeviceSourceType.Power:
				case DeviceSourceType.HeartRate:
				case DeviceSourceType.Cadence:
					bikeManager.SetSource(type, device);
					bikeManager.ReleaseRemovedDevices();
					break;
				case DeviceSourceType.Controllable:
					bikeManager.SetControllable(new ResistanceController(device));
					bikeManager.ReleaseRemovedDevices();
					break;
				default:
					throw new ArgumentOutOfRangeException();
				}
				return true;
			}
			catch (ArgumentException)
			{
				// A rejected device gets a warning naming the source type, its row is deselected
				// and the current source's row reselected.
				bikeManager.ReleaseRemovedDevices();
				if (flashMessage != null)
				{
					flashMessage.Hide();
				}
				flashMessage = FlashMessageFactory.CreateWarning(string.Format(I18n.Settings.Get("deviceAsSourceFailMessage"), type.DisplayName()));
				flashMessage.HideButton.Hidden = true;
				flashMessage.Show();
				view.DeselectItem(new ListViewPath(0, data.IndexOf(device.DeviceInfo)));
				SelectSourceTypeDeviceItem();
				return false;
			}
		}

		public void ItemSelected(int section, int row)
		{
			// Selection is forced to a single row before the new row is selected.
			view.AllowsMultipleSelection = false;
			view.SelectItem(new ListViewPath(section, row));
			// Only row indexes into the data; section is used just for the selection path.
			BaseDevice baseDevice = bikeManager.DeviceAdapter.CreateDevice(data[row]);
			// Already connected devices skip the pending state and are applied at once.
			if (baseDevice.ConnectionStatus == DeviceConnectionStatus.Connected)
			{
				SetConnectedDeviceAsSource(baseDevice);
				return;
			}
			pendingConnectionDevice = baseDevice;
			this.OnConnectingDeviceChanged?.Invoke(pendingConnectionDevice);
		}

		public void Handle(DeviceConnectionStatusChangedMessage message)
		{
			if (data == null)
			{
				return;
			}
			// Only status changes for the pending device matter; others are ignored.
			if (message.Device == pendingConnectionDevice)
			{
				if (pendingConnectionDevice.ConnectionStatus == DeviceConnectionStatus.Connected)
				{
					// When the device is refused while filtering, its row is removed and it is
					// recorded as ignored.
					if (!SetConnectedDeviceAsSource(pendingConnectionDevice) && applyDeviceFilter)
					{
						ignoredDevices.Add(message.Device.DeviceInfo);
						data.Remove(message.Device.DeviceInfo);
						view.ReloadData();
					}
				}
				else if (pendingConnectionDevice.ConnectionStatus == DeviceConnectionStatus.Disconnected || pendingConnectionDevice.ConnectionStatus == DeviceConnectionStatus.Released)
				{
					bikeManager.ReleaseRemovedDevices();
					if (flashMessage != null)
					{
						flashMessage.Hide();
					}
					// BLE devices that failed for lack of a free channel get their own message.
					if (pendingConnectionDevice is BleDevice bleDevice && bleDevice.OutOfChannelConnectFail)
					{
						flashMessage = FlashMessageFactory.CreateWarning(I18n.Other.Get("deviceMaxChannelsLimit"));
					}
					else
					{
						flashMessage = FlashMessageFactory.CreateWarning(I18n.Settings.Get("deviceConnectionFailMessage"));
					}
					flashMessage.HideButton.Hidden = true;
					flashMessage.Show();
					view.DeselectItem(new ListViewPath(0, data.IndexOf(pendingConnectionDevice.DeviceInfo)));
					SelectSourceTypeDeviceItem();
				}
				// Any status other than Connecting, Connected included, ends the pending attempt
				// and tells listeners.
				if (message.Device.ConnectionStatus != DeviceConnectionStatus.Connecting)
				{
					this.OnConnectingDeviceChanged?.Invoke(null);
					pendingConnectionDevice = null;
				}
			}
		}

		public void CancelConnectingToDevice()
		{
			if (pendingConnectionDevice != null)
			{
				// The info is kept for deselection; pending is cleared first so later status
				// messages for this device are ignored.
				DeviceInfo deviceInfo = pendingConnectionDevice.DeviceInfo;
				pendingConnectionDevice = null;
				view.DeselectItem(new ListViewPath(0, data.IndexOf(deviceInfo)));
				SelectSourceTypeDeviceItem();
				bikeManager.ReleaseRemovedDevices();
				// Listeners are told no connection is pending, which hides the screen's indicator.
				this.OnConnectingDeviceChanged?.Invoke(null);
			}
		}
	}
}
