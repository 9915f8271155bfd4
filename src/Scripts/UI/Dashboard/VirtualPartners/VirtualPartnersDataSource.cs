/*
 * Supplies rows for a single-section virtual partner list. Each row reuses a recycled
 * VirtualPartnerView when the list has one, fills it from the entry in Data at that row, and
 * colours it by row parity and selection. There are no headers, and every row is 80 units tall.
 * Power appears as average W/kg or as FTP, depending on the unit passed at construction. The list
 * controller edits Data directly and reloads the list afterwards.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersDataSource : IListViewDataSource
	{
		/// <summary>
		/// Recycle key; views created here are tagged with it so GetRecycledItem can hand them back
		/// later.
		/// </summary>
		private const string RecycleId = "VirtualPartnerView";

		private readonly UnitSystem unitSystem;
		private readonly PowerUnit powerUnit;
		private readonly bool indicateSelected;

		public List<VirtualPartnerData> Data = new List<VirtualPartnerData>();

		public VirtualPartnersDataSource(UnitSystem unitSystem, PowerUnit powerUnit, bool indicateSelected)
		{
			this.unitSystem = unitSystem;
			this.powerUnit = powerUnit;
			this.indicateSelected = indicateSelected;
		}

		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			autoDestroy = true;
			return null;
		}

		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 0;
		}

		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			// The row indexes Data directly, and the section is ignored because there is only one.
			var virtualPartner = Data[row];
			var view = (VirtualPartnerView)listView.GetRecycledItem(RecycleId);
			if (view == null)
			{
				view = UIRect.Create<VirtualPartnerView>(listView.transform);
				view.RecycleId = RecycleId;
			}

			// Selected partners get blue tones only when indicateSelected is true; otherwise odd
			// rows are clear and even rows dark. For example, a selected row 3 is Blue and a
			// selected row 2 is Blue25.
			if (virtualPartner.Selected && indicateSelected)
			{
				view.BackgroundColor = row % 2 == 1 ? Colors.Blue : Colors.Blue25;
			}
			else
			{
				view.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
			}

			view.SetName(virtualPartner.UserName);
			view.SetAvatar(virtualPartner.UserAvatarUrl);
			view.SetCareerLevel(virtualPartner.UserCareerLevelName);
			view.SetTime(virtualPartner.Duration.TotalSeconds);
			view.SetDeviceName(virtualPartner.DeviceName);
			// Any unit other than WattPerKg shows the partner's FTP instead of per-kg power.
			if (powerUnit == PowerUnit.WattPerKg)
			{
				view.SetPower(virtualPartner.AveragePowerPerKg);
			}
			else
			{
				view.SetFtp(virtualPartner.UserFtp);
			}
			view.SetSpeed(virtualPartner.AverageSpeed, unitSystem);

			return view;
		}

		public float GetItemHeight(UIListView listView, int section, int row)
		{
			return 80;
		}

		public int GetRowCount(UIListView listView, int section)
		{
			return Data.Count;
		}

		public int GetSectionCount(UIListView listView)
		{
			return 1;
		}

		/// <summary>
		/// Empty: row content is set only when GetItem builds or reuses a view.
		/// </summary>
		public void UpdateItem(UIListView listView, int section, int row)
		{
		}
	}
}
