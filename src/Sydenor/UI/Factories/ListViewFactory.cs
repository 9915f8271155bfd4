/*
 * Creates a vertical list view with the shared scrollbar thickness and scroll view style.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;

namespace Sydenor.UI
{
	public static class ListViewFactory
	{
		public static UIListView Create(UnityEngine.Transform parent)
		{
			var listView = UIRect.Create<UIListView>(parent);
			listView.SetScrollbarThickness(ScrollViewFactory.ScrollbarThickness);
			SetStyle(listView);
			return listView;
		}
		
		/// <summary>
		/// Gives the scroll view style to a list view built elsewhere.
		/// </summary>
		public static void SetStyle(UIListView listView)
		{
			ScrollViewFactory.SetStyle(listView);
		}
	}
}
