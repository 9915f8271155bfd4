/*
 * Mobile dashboard that shows one content view at a time. Each Show call removes the current child
 * of Content and creates a fresh route or race view sized to the screen. Unlike desktop, it has no
 * sliding strip and no navigation graph. It also turns the menu button into a round 66×66 button.
 */
namespace Sydenor.UI.Dashboard
{

	using PeldaRia.UI;

	public class DashboardScreenMobile : DashboardScreenBase
	{
		public override void ShowRaceDashboard()
		{
			this.CheckClearContent();

			var view = UIRect.Create<OnlineRace.OnlineRacesDashboardViewMobile>(this.Content.transform);

			view.Controller.DashboardController = Controller;
			view.transform.localPosition = UnityEngine.Vector3.zero;

			view.RaceDetailView.ShowStartList = Controller.ShowStartList;
		}

		public override void ShowRouteDashboard()
		{
			this.CheckClearContent();

			var view = UIRect.Create<RouteDashboardViewMobile>(this.Content.transform);

			this.Controller.RouteDashboardController = view.Controller;
			view.Controller.DashboardController = Controller;
		}

		/// <summary>
		/// Only the first child is destroyed. Unity destroys objects at the end of the frame, so
		/// the old and new views briefly exist together.
		/// </summary>
		private void CheckClearContent()
		{
			if (this.Content.transform.childCount > 0)
			{
				UnityEngine.Object.Destroy(this.Content.transform.GetChild(0).gameObject);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			this.menuButton.Size = new UnityEngine.Vector2(66, 66);
			// Half the width makes the corners meet: a radius of 33 on a 66×66 button gives a
			// circle.
			this.menuButton.SetCornerRadius(this.menuButton.Width / 2);
			this.menuButton.Image.Size = new UnityEngine.Vector2(30, 24);
		}

		protected override void LayoutChildren()
		{
			this.Content.Size = this.Size;

			base.LayoutChildren();

			this.menuButton.Image.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);
		}
	}
}
