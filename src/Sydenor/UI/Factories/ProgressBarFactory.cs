/*
 * Builds progress bars of 280 by 8 with a 20% white track and a yellow fill; SetStyle restyles a
 * bar made elsewhere without changing its size.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{
	public static class ProgressBarFactory
	{
		public const float Height = 8;
		public const float Width = 280;
		
		
		public static UIProgressBar Create(UnityEngine.Transform parent)
		{
			var progressBar = UIRect.Create<UIProgressBar>(parent);
			progressBar.Size = new UnityEngine.Vector2(Width, Height);
			SetStyle(progressBar);
			return progressBar;
		}
		
		public static void SetStyle(UIProgressBar progressBar)
		{
			progressBar.BackgroundColor = Colors.White20;
			progressBar.SetCornerRadius(float.MaxValue);
			// Masks the fill view to the rounded track.
			progressBar.MaskChildren = true;
			progressBar.FillView.BackgroundColor = Colors.Yellow;
		}
	}
}
