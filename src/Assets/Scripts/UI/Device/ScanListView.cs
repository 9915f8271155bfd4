/*
 * List view of scanned devices for one source type, with a ScanListViewController attached to
 * handle selection. A waiting indicator overlay covers the whole list while it is empty. Once a
 * device is listed the overlay shrinks to a 30-unit strip, so scanning stays visible without
 * hiding rows. The data source is created once, from the source type.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
	public class ScanListView : UIListView
	{
		public UIRect scanProgressOverlay;

		public UIWaitingIndicatorView scanProgressIndicator;

		private DeviceSourceType type;

		public ScanListViewController Controller { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			Controller = this.AddComponent<ScanListViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			// Both listeners are removed again in OnDestroy.
			OnVisibleItemsChanged.AddListener(UpdateVisibleItems);
			OnItemSelected.AddListener(Controller.ItemSelected);
			ListViewFactory.SetStyle(this);
			scanProgressOverlay = UIRect.Create<UIRect>(base.transform);
			scanProgressIndicator = UIRect.Create<UIWaitingIndicatorView>(scanProgressOverlay.transform);
			scanProgressIndicator.SetTarget(scanProgressOverlay);
			// Shown from the start and not hidden here; only its overlay's size changes.
			scanProgressIndicator.Show();
		}

		protected override void OnDestroy()
		{
			OnVisibleItemsChanged.RemoveListener(UpdateVisibleItems);
			OnItemSelected.RemoveListener(Controller.ItemSelected);
		}

		public void SetSourceType(DeviceSourceType value)
		{
			type = value;
			// The data source can be created only once; a second call throws.
			if (DataSource != null)
			{
				throw new InvalidOperationException("DeviceSourceType can be set just once");
			}
			DataSource = new ScannedDevicesDataSource(type);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Layout depends on whether any device has been found yet.
			if (DataSource is ScannedDevicesDataSource scannedDevicesDataSource && scannedDevicesDataSource.Data.Count > 0)
			{
				scanProgressOverlay.Width = base.Width;
				scanProgressOverlay.Height = 30f;
				scanProgressOverlay.Layout(0.5f, 1f, 0.5f, 1f);
			}
			else
			{
				scanProgressOverlay.Size = base.Size;
				scanProgressOverlay.Layout();
			}
			// The indicator is re-laid out to fit the resized overlay.
			scanProgressIndicator.NeedsLayoutChildren = true;
		}
	}
}
