/*
 * Shows scan progress as an image that rides along a progress bar, with a centered percentage
 * label underneath. Initialize builds the three children and fixes the view's height from their
 * stacked heights and gaps. The Value setter takes a percent, updates the bar and the label, and
 * marks layout dirty. The next LayoutChildren pass then stacks the children and moves the image to
 * the bar's fill point.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
	public class AutoscanProgressView : UIView
	{
		const string LoadingBikerPath = "Images/loadingBiker";
		const int ContentWidth = 355;
		const int Space = 10;
		const int Space2 = 31;
		
		UIImage image;
		UIProgressBar bar;
		UILabel percentLabel;

		protected override void Initialize()
		{
			base.Initialize();
			Width = ContentWidth;
			
			image = UIRect.Create<UIImage>(transform, "image");
			image.Sprite = Resources.Load<Sprite>(LoadingBikerPath);
			image.Size = image.NativeSize / 2;

			bar = ProgressBarFactory.Create(transform);
			bar.name = "bar";
			// The bar fills the width the image does not take, so the image's centre can travel
			// along it.
			bar.Width = Width - image.Width;
			
			percentLabel = LabelFactory.Create(transform, 54, FontTypeFace.Monospaced);
			percentLabel.name = "percentLabel";
			percentLabel.Size = new Vector2(355, 38);
			percentLabel.Alignment = TextAnchor.MiddleCenter;
			
			// The height is fixed once here, so later size changes to any child do not resize the
			// view.
			Height = image.Height + Space + bar.Height + Space2 + percentLabel.Height;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			image.Top = 0;
			bar.Top = image.Bottom + Space;
			percentLabel.Top = bar.Bottom + Space2;
			
			// The image centre sits at the filled end of the bar. With bar.Value 0.25, it is a
			// quarter of the bar's width in from the bar's left edge.
			image.CenterX = bar.Left + bar.Width * bar.Value;
			bar.CenterX = Width * 0.5f;
			percentLabel.CenterX = Width * 0.5f;
			
			// The bar's own children are laid out again right away, so its fill matches the new
			// Value in this same pass.
			bar.NeedsLayoutChildren = true;
			bar.LayoutChildrenIfNeeded();
		}
		
		public float ProgressBarCenterX
		{
			// Moves the whole view so that the bar's centre lands on the given x. The term in
			// brackets is the bar's offset from the view centre, which is zero while
			// LayoutChildren keeps the bar centred.
			set => CenterX = value + (Width * 0.5f - bar.CenterX);
		}
		
		public float ProgressBarCenterY
		{
			set => CenterY = value + (Height * 0.5f - bar.CenterY);
		}
		
		public float Value
		{
			set
			{
				// The value is a percent from 0 to 100, and the bar wants a fraction: 75 becomes
				// 0.75. The label formats the unscaled percent.
				bar.Value = value * 0.01f;
				percentLabel.Text = Sydenor.Utils.Units.PercentFormatter.Format(value, UnitFormat.Style2);
				NeedsLayoutChildren = true;
			}
		}
	}
}
