/*
 * Creates a horizontal list view under the parent, with the shared scrollbar thickness and scroll
 * view style.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;

namespace Sydenor.UI
{
	public static class HorizontalListViewFactory
	{
		public static UIHorizontalListView Create(UnityEngine.Transform parent)
		{
			var listView = UIRect.Create<UIHorizontalListView>(parent);
			listView.SetScrollbarThickness(ScrollViewFactory.ScrollbarThickness);
			ScrollViewFactory.SetStyle(listView);
			return listView;
		}
	}
}
