/*
 * Shows a scrollable list of virtual partners. It creates its own controller in Awake, installs a
 * data source with the controller's units and selection flag in Start, and asks for the first
 * page. While the controller reports UpdatedList, reaching the bottom of the scroll range
 * (normalized y below float.Epsilon) requests one more page. After that, no further request is
 * made until the list has been scrolled back up.
 */
using System.Security;
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.UI.ListView;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersListView : UIListView
	{
		/// <summary>
		/// Starts true, so the bottom of the list triggers nothing until it has been scrolled away
		/// from once.
		/// </summary>
		private bool endOfListTriggered = true;

		public VirtualPartnersListViewController Controller
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			Controller = this.AddComponent<VirtualPartnersListViewController>();
		}

		protected override void Start()
		{
			base.Start();
			// The data source keeps its own copies of these values, so later changes to
			// IndicateSelected do not reach it.
			DataSource = new VirtualPartnersDataSource(Controller.UnitSystem, Controller.PowerUnit, Controller.IndicateSelected);
			Controller.LoadNextPage();
		}

		protected override void Update()
		{
			base.Update();
			
			if (!Controller.UpdatedList) return;
			
			if (ScrollRectComponent.normalizedPosition.y < float.Epsilon && !endOfListTriggered)
			{
				Controller.LoadNextPage();
				endOfListTriggered = true;
			}
			else if (ScrollRectComponent.normalizedPosition.y > float.Epsilon && endOfListTriggered)
			{
				endOfListTriggered = false;
			}
		}

		public void ScrollToStart()
		{
			// A normalized y of 1 is the top, the opposite end from the load trigger in Update.
			ScrollRectComponent.normalizedPosition = Vector2.one;
		}

		protected override void Initialize()
		{
			base.Initialize();
			// Row taps go to the controller, which maps the row to its partner.
			OnItemSelected.AddListener(Controller.ItemSelected);
			SetScrollbarThickness(6);
			ScrollViewFactory.SetStyle(this);
		}

		protected override void OnDestroy()
		{
			OnItemSelected.RemoveListener(Controller.ItemSelected);
		}
	}
}
