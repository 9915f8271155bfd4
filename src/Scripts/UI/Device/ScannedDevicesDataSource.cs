/*
 * Supplies a list view with rows for scanned devices of one sensor type, reading them from the
 * public Data list in one section. GetItem reuses or creates a row and fills the fields that come
 * from DeviceInfo, plus the type fixed at construction. UpdateItem refreshes only rows currently
 * visible, adding the name, the live signal strength from the device adapter and the selection
 * state.
 */
namespace Sydenor.UI.Device {
    using System.Collections.Generic;
    using AiUnity.Common.Log;
    using Backend.Device;
    using Caliburn.Micro;
    using PeldaRia.UI;
    using PeldaRia.UI.ListView;

    public class ScannedDevicesDataSource : IListViewDataSource {
        private const string RecycleId = "ScannedDeviceItemView";

        /// <summary>
        /// Callers fill and change this list. Row indexes map directly to its positions.
        /// </summary>
        public readonly IList<DeviceInfo> Data = new List<DeviceInfo>();

        private readonly DeviceSourceType type;
        private int viewCount = 0;
        private readonly IDeviceAdapter mainDeviceAdapter;

        public ScannedDevicesDataSource(DeviceSourceType type) {
            this.type = type;
            // The adapter is resolved from the IoC container once, when the data source is built,
            // and is queried for each visible row in UpdateItem.
            this.mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
        }

        #region IListViewDataSource implementation

        public int GetSectionCount(UIListView listView) {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section) {
            return this.Data.Count;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row) {
            var device = this.Data[row];
            // A recycled row still shows its previous device. The calls below overwrite
            // manufacturer, interface and type icon, while name, signal and selection are left for
            // UpdateItem.
            var item = (ScannedDeviceItemView)listView.GetRecycledItem(RecycleId);
            if (item == null) {
                item = UIRect.Create<ScannedDeviceItemView>(listView.transform);
                item.RecycleId = RecycleId;
            }
            item.name = $"ScannedDeviceItemView[{row}]";

            item.SetManufacturer(device.Manufacturer);
            item.SetInterface(device.Interface);
            // Every row gets the data source's type icon, not a per-device type.
            item.SetSourceType(this.type);

            return item;
        }

        public void UpdateItem(UIListView listView, int section, int row) {
            var item = listView.GetVisibleItem(new ListViewPath(section, row)) as ScannedDeviceItemView;
            // Rows not currently visible have no item to update and are skipped.
            if (item == null) {
                return;
            }

            var device = Data[row];
            item.SetName(device.Name);
            item.SetSignalStrength(this.mainDeviceAdapter.SignalStrength(device.Address));
            item.SetSelected(listView.IsItemSelected(new ListViewPath(section, row)));
        }

        public float GetItemHeight(UIListView listView, int section, int row) {
            return 99f;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy) {
            // A null header with zero height means the list shows no section header.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section) {
            return 0f;
        }

        #endregion
    }
}
