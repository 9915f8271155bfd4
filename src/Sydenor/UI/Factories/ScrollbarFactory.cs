/*
 * Creates a UIScrollbar with a fixed thickness, a faint white track and a White20 handle, both
 * rounded at half the thickness, and adds MouseOverPointer.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{
	public static class ScrollbarFactory
	{
		public const float ScrollbarThickness = 6;
		
		
		public static UIScrollbar Create(UnityEngine.Transform parent)
		{
			var scrollbar = UIRect.Create<UIScrollbar>(parent);
			scrollbar.Thickness = ScrollbarThickness;
			SetStyle(scrollbar);
			scrollbar.AddComponent<MouseOverPointer>();
			return scrollbar;
		}
		
		public static void SetStyle(UIScrollbar scrollbar)
		{
			if (scrollbar == null)
			{
				return;
			}
			
			// The radius is half the current thickness: 6 gives 3, so the ends come out fully
			// round. The thickness must be set before this runs, and a null scrollbar is left
			// alone.
			float halfRadius = scrollbar.Thickness / 2;
			scrollbar.BackgroundColor = Colors.White5;
			scrollbar.SetCornerRadius(halfRadius);
			scrollbar.Handle.BackgroundColor = Colors.White20;
			scrollbar.Handle.SetCornerRadius(halfRadius);
		}
	}
}
