/*
 * Creates a UIScrollView with 6-unit scrollbars and styles both bars through ScrollbarFactory.
 * SetStyle does nothing for a null view, and ScrollbarFactory.SetStyle skips a null bar.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{
	public static class ScrollViewFactory
	{
		public const float ScrollbarThickness = 6;
		
		
		public static UIScrollView Create(UnityEngine.Transform parent)
		{
			var scrollView = UIRect.Create<UIScrollView>(parent);
			// The thickness must be set before styling, because ScrollbarFactory derives the
			// corner radius from it.
			scrollView.SetScrollbarThickness(ScrollbarThickness);
			SetStyle(scrollView);
			return scrollView;
		}
		
		public static void SetStyle(UIScrollView scrollView)
		{
			if (scrollView == null)
			{
				return;
			}
			
			ScrollbarFactory.SetStyle(scrollView.HorizontalScrollBar);
			ScrollbarFactory.SetStyle(scrollView.VerticalScrollBar);
		}
	}
}
