/*
 * Holds the virtual partners list's data and paging state. Pages are requested through
 * LoadPageAction with a page number; whoever handles it returns results through AddItems and
 * updates LastLoadedCount. Data lives on the view's VirtualPartnersDataSource, so it is usable
 * only after the view's Start installs that source. Selection and removal find items by
 * ActivityId, and every change reloads the list view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using Caliburn.Micro;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersListViewController : ViewController
	{
		public const int PageSize = 100;
		/// <summary>
		/// Starts at PageSize so the first LoadNextPage goes ahead. Any page shorter than PageSize
		/// stops further loading: 100 loaded continues, 37 stops.
		/// </summary>
		public int LastLoadedCount { get; set; } = PageSize;

		private VirtualPartnersListView view;

		public List<VirtualPartnerData> Data
		{
			get
			{
				return ((VirtualPartnersDataSource)view.DataSource).Data;
			}
			set
			{
				((VirtualPartnersDataSource)view.DataSource).Data = value;
			}
		}

		public Action<VirtualPartnerData> VirtualPartnerSelectionChanged
		{
			get;
			set;
		}

		public Action<int> LoadPageAction
		{
			get;
			set;
		}

		public UnitSystem UnitSystem
		{
			get;
			private set;
		}

		public PowerUnit PowerUnit
		{
			get;
			private set;
		}

		public bool IndicateSelected
		{
			get;
			set;
		}

		public bool UpdatedList
		{
			get;
			set;
		}

		public int CurrentPage
		{
			get;
			set;
		}

		protected override void Awake()
		{
			base.Awake();
			var userManager = IoC.Get<IUserManager>();
			UnitSystem = userManager.GetUser().UnitSystem;
			PowerUnit = userManager.GetSettings().PowerUnit;
			view = GetComponent<VirtualPartnersListView>();
		}

		public void LoadNextPage()
		{
			if (LastLoadedCount < PageSize)
			{
				return;
			}

			LoadPageAction?.Invoke(CurrentPage);
			// The first request is page 0, then 1, 2 and so on. After a new search, AddItems sets
			// it to 1, so the next request is page 1.
			CurrentPage++;
		}

		public void ItemSelected(int section, int row)
		{
			// The row indexes Data directly; the section is ignored.
			var item = Data[row];
			VirtualPartnerSelectionChanged?.Invoke(item);
		}

		public void SetItemSelected(VirtualPartnerData vp, bool selected)
		{
			// SingleOrDefault throws if two items share the ActivityId; an unknown id changes
			// nothing and skips the reload.
			var virtualPartner = Data.SingleOrDefault(v => v.ActivityId == vp.ActivityId);
			if (virtualPartner != null)
			{
				virtualPartner.Selected = selected;
				view.ReloadData();
			}
		}

		public void RemoveItem(VirtualPartnerData virtualPartner)
		{
		    // When nothing matches, null goes to Remove, which returns false, and no reload
		    // happens.
		    if (Data.Remove( Data.SingleOrDefault(vp => vp.ActivityId == virtualPartner.ActivityId)))
            {
				view.ReloadData();
			}
		}

		public void AddItem(VirtualPartnerData virtualPartner)
		{
			Data.Add(virtualPartner);
			view.ReloadData();
		}

		public void AddItems(IEnumerable<VirtualPartnerData> virtualPartners, bool newSearch = false)
		{
		    // Results that arrive after the view is destroyed are dropped.
		    if (view.IsDestroyed())
		    {
		        return;
		    }

			// A new search clears existing rows and resets paging. If Data is already empty, the
			// rows are simply appended and CurrentPage is left as it is.
			if (Data.Count > 0 & newSearch)
			{
				Data.Clear();
				CurrentPage = 1;
			} 

			Data.AddRange(virtualPartners);
			view.ReloadData();

			if (newSearch)
			{
				view.ScrollToStart();
			}
		}
	}
}
