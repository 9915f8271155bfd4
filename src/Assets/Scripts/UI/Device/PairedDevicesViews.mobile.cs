/*
 * Mobile device source view that restyles the base view and lays it out by hand. Labels are
 * anchored to their lower edges and sized to their text. Each label's position is derived from its
 * neighbour's edges. Setters that change text re-trim widths and flag a relayout so those derived
 * positions are recomputed.
 */
using UnityEngine;

namespace Sydenor.UI.Device
{
	public class DeviceSourceViewMobile : DeviceSourceViewBase
	{
		protected override void Initialize()
		{
			base.Initialize();
			TypeLabel.FontSize = 24;
			TypeLabel.Alignment = TextAnchor.LowerLeft;
			NameLabel.Alignment = TextAnchor.LowerLeft;
			NameLabel.Color = Colors.Black70;
			unitLabel.Alignment = TextAnchor.LowerRight;
			valueLabel.Alignment = TextAnchor.LowerRight;
			Color color = IconImage.Color;
			// Alpha 0.1 leaves the centred icon as a faint backdrop behind the text.
			color.a = 0.1f;
			IconImage.Color = color;
			ConnectionStatusLabel.Color = Colors.Black90;
			ConnectionStatusLabel.Font = Fonts.WorkSansBold;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			IconImage.CenterX = base.Width * 0.5f;
			IconImage.CenterY = base.Height * 0.5f;
			unitLabel.Right = base.Width - 20f;
			unitLabel.Top = 24f;
			// The value sits 7 units left of the unit label, so the unit width must be current;
			// SetValueUnits trims both labels before relayout.
			valueLabel.Right = unitLabel.Left - 7f;
			valueLabel.Top = 20f;
			TypeLabel.Left = 20f;
			TypeLabel.Top = 17f;
			NameLabel.Left = TypeLabel.Right + 7f;
			// Works out to 14, slightly above the value label at 20.
			NameLabel.Top = 20f - 6f;
			SignalImageView.Left = 20f;
			SignalImageView.Bottom = base.Height - 20f;
			ConnectionStatusLabel.Left = SignalImageView.Right + 15f;
			ConnectionStatusLabel.CenterY = SignalImageView.CenterY;
			// Right edge lands at Width - 15, 5 units past the 20-unit margin used elsewhere.
			ChangeButton.Right = base.Width - 20f + 5f;
			ChangeButton.Bottom = base.Height - 20f;
		}

		public override void SetValueUnits(string value, string units)
		{
			base.SetValueUnits(value, units);
			valueLabel.TrimSize();
			unitLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		public override void SetName(string value)
		{
			NameLabel.Text = value ?? "";
			// Null becomes empty text; width is the preferred text width plus 10 padding, so
			// NameLabel.Right follows the text.
			NameLabel.Width = NameLabel.TextComponent.preferredWidth + 10f;
			NeedsLayoutChildren = true;
		}

		public override void SetSourceType(DeviceSourceType value)
		{
			base.SetSourceType(value);
			// Recomputed because NameLabel.Left is derived from TypeLabel.Right in LayoutChildren.
			TypeLabel.Width = TypeLabel.TextComponent.preferredWidth + 10f;
		}
	}
}
