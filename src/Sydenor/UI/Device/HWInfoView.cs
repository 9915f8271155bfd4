/*
 * Shows a device's hardware details as a four-row grid of caption and value labels. Manufacturer
 * is alone on the first row, followed by firmware with serial, software with model, and hardware
 * with sensor location. Initialize creates the fourteen labels with localized captions, fixes the
 * last column width so the four width fractions add to 1, and records each label's cell in the
 * layout table. LayoutChildren sizes every cell from those fractions and the view's size, widening
 * a label across the empty cells to its right. The Set methods fill the value labels, Clear
 * empties them, and ShowEmpty hides or shows all labels.
 */
using System.Linq;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class HWInfoView : UIView
    {
        /// <summary>
        /// Fractions of the view's width for the four columns, left to right. The last entry is
        /// overwritten in Initialize with what the first three leave: 1 - (0.35 + 0.18 + 0.32) =
        /// 0.15.
        /// </summary>
        private readonly float[] ColumnProcentualWidths =
        {
            .35f, .18f,
            .32f, 0f,
        };

        private UILabel manufactureLabel;
        private UILabel manufactureValueLabel;
        private UILabel firmwareLabel;
        private UILabel firmwareValueLabel;
        private UILabel softwareLabel;
        private UILabel softwareValueLabel;
        private UILabel hardwareLabel;
        private UILabel hardwareValueLabel;
        private UILabel serialLabel;
        private UILabel serialValueLabel;
        private UILabel modelLabel;
        private UILabel modelValueLabel;
        private UILabel sensorLocationLabel;
        private UILabel sensorLocationValueLabel;

        /// <summary>
        /// Height of one grid row, recomputed on each layout pass as Height divided by the number
        /// of rows.
        /// </summary>
        private float labelHeight;

        /// <summary>
        /// Rows of the grid, each holding caption, value, caption, value. A null cell stays empty
        /// and lets the label before it extend over it.
        /// </summary>
        UILabel[][] layout;

        protected override void Initialize()
        {
            base.Initialize();

            // Has to run before any layout, because LayoutLabel and the spanning step read all
            // four entries. Deriving the last entry keeps the columns filling exactly the full
            // width.
            ColumnProcentualWidths[3] = 1f - ColumnProcentualWidths.Take(3).Sum();

            manufactureLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            manufactureLabel.name = nameof(manufactureLabel);
            manufactureLabel.Color = Colors.Black;
            manufactureLabel.Alignment = TextAnchor.MiddleLeft;
            manufactureLabel.Text = I18n.Settings.Get("deviceManufacturerNameLabel");

            manufactureValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            manufactureValueLabel.name = nameof(manufactureValueLabel);
            manufactureValueLabel.Color = Colors.Black;
            manufactureValueLabel.Alignment = TextAnchor.MiddleLeft;

            softwareLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            softwareLabel.name = nameof(softwareLabel);
            softwareLabel.Color = Colors.Black;
            softwareLabel.Alignment = TextAnchor.MiddleLeft;
            softwareLabel.Text = I18n.Settings.Get("deviceSoftwareRevisionLabel");

            softwareValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            softwareValueLabel.name = nameof(softwareValueLabel);
            softwareValueLabel.Color = Colors.Black;
            softwareValueLabel.Alignment = TextAnchor.MiddleLeft;

            firmwareLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            firmwareLabel.name = nameof(firmwareLabel);
            firmwareLabel.Color = Colors.Black;
            firmwareLabel.Alignment = TextAnchor.MiddleLeft;
            firmwareLabel.Text = I18n.Settings.Get("deviceFirmwareRevisionLabel");

            firmwareValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            firmwareValueLabel.name = nameof(firmwareValueLabel);
            firmwareValueLabel.Color = Colors.Black;
            firmwareValueLabel.Alignment = TextAnchor.MiddleLeft;

            hardwareLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            hardwareLabel.name = nameof(hardwareLabel);
            hardwareLabel.Color = Colors.Black;
            hardwareLabel.Alignment = TextAnchor.MiddleLeft;
            hardwareLabel.Text = I18n.Settings.Get("deviceHardwareRevisionLabel");

            hardwareValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            hardwareValueLabel.name = nameof(hardwareValueLabel);
            hardwareValueLabel.Color = Colors.Black;
            hardwareValueLabel.Alignment = TextAnchor.MiddleLeft;

            serialLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            serialLabel.name = nameof(serialLabel);
            serialLabel.Color = Colors.Black;
            serialLabel.Alignment = TextAnchor.MiddleLeft;
            serialLabel.Text = I18n.Settings.Get("deviceSerialNumberLabel");

            serialValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            serialValueLabel.name = nameof(serialValueLabel);
            serialValueLabel.Color = Colors.Black;
            serialValueLabel.Alignment = TextAnchor.MiddleLeft;

            modelLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            modelLabel.name = nameof(modelLabel);
            modelLabel.Color = Colors.Black;
            modelLabel.Alignment = TextAnchor.MiddleLeft;
            modelLabel.Text = I18n.Settings.Get("deviceModelNumberLabel");

            modelValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            modelValueLabel.name = nameof(modelValueLabel);
            modelValueLabel.Color = Colors.Black;
            modelValueLabel.Alignment = TextAnchor.MiddleLeft;

            sensorLocationLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            sensorLocationLabel.name = nameof(sensorLocationLabel);
            sensorLocationLabel.Color = Colors.Black;
            sensorLocationLabel.Alignment = TextAnchor.MiddleLeft;
            sensorLocationLabel.Text = I18n.Settings.Get("deviceSensorLocationLabel");

            sensorLocationValueLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            sensorLocationValueLabel.name = nameof(sensorLocationValueLabel);
            sensorLocationValueLabel.Color = Colors.Black;
            sensorLocationValueLabel.Alignment = TextAnchor.MiddleLeft;

            // LayoutChildren, SetFontSize and the loop below all need this table, so it must exist
            // before the view is first laid out.
            layout = new UILabel[][]
            {
                new[] {manufactureLabel, manufactureValueLabel, null, null},
                new[] {firmwareLabel, firmwareValueLabel, serialLabel, serialValueLabel},
                new[] {softwareLabel, softwareValueLabel, modelLabel, modelValueLabel},
                new[] {hardwareLabel, hardwareValueLabel, sensorLocationLabel, sensorLocationValueLabel},
            };

            for (byte j = 0; j < layout.Length; j++)
            {
                for (byte i = 0; i < layout[j].Length; i++)
                {
                    // Unity's bool conversion of an Object is false for null, so empty cells are
                    // skipped.
                    if (layout[j][i])
                    {
                        layout[j][i].Alignment = TextAnchor.MiddleLeft;
                        layout[j][i].TextComponent.lineSpacing = .7f;

                        // Odd columns hold values, which get a lighter black than the captions in
                        // the even columns.
                        if (i % 2 != 0)
                            layout[j][i].Color = Colors.Black80;
                    }
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With four rows and a Height of 100, each row is 25 tall and the rows start at 0, 25,
            // 50 and 75.
            labelHeight = Height / layout.Length;

            UILabel spanningLabel = null;
            for (byte j = 0; j < layout.Length; j++)
            {
                for (byte i = 0; i < layout[j].Length; i++)
                {
                    // Example with a Width of 600: the columns are 210, 108, 192 and 90 wide and
                    // start at 0, 210, 318 and 510. On the first row the manufacturer value label
                    // starts at 108 wide, then grows by 192 and by 90 to 390, reaching the right
                    // edge.
                    if (layout[j][i])
                    {
                        // Each placed label becomes the one that any later empty cells in the same
                        // row widen.
                        spanningLabel = layout[j][i];
                        LayoutLabel(spanningLabel, i, j);
                    }
                    else if (spanningLabel)
                        spanningLabel.Width += ColumnProcentualWidths[i] * Width;
                }

                // Reset for every row, so an empty cell at the start of the next row cannot widen
                // the last label of this one.
                spanningLabel = null;
            }
        }

        /// <summary>
        /// Applies one size to every label in the table, captions and values alike.
        /// </summary>
        public void SetFontSize(int size)
        {
            for (byte j = 0; j < layout.Length; j++)
            {
                for (byte i = 0; i < layout[j].Length; i++)
                {
                    if (layout[j][i]) layout[j][i].FontSize = size;
                }
            }
        }

        private void LayoutLabel(UIRect label, byte x, byte y)
        {
            // Size is set afresh on every pass, so the widening added for spanning cells never
            // accumulates over repeated layouts.
            label.Size = new Vector2(ColumnProcentualWidths[x] * Width, labelHeight);
            // The left edge is the sum of the fractions of all earlier columns. For column 2 that
            // is 0.35 + 0.18 = 0.53 of the width.
            label.Left = ColumnProcentualWidths.Take(x).Sum() * Width;
            label.Top = y * labelHeight;
        }

        /// <summary>
        /// Hides every label when true (the default) and shows them all when false; their text is
        /// kept either way.
        /// </summary>
        public void ShowEmpty(bool showEmpty = true)
        {
            manufactureLabel.Hidden = showEmpty;
            manufactureValueLabel.Hidden = showEmpty;
            firmwareLabel.Hidden = showEmpty;
            firmwareValueLabel.Hidden = showEmpty;
            softwareLabel.Hidden = showEmpty;
            softwareValueLabel.Hidden = showEmpty;
            hardwareLabel.Hidden = showEmpty;
            hardwareValueLabel.Hidden = showEmpty;
            serialLabel.Hidden = showEmpty;
            serialValueLabel.Hidden = showEmpty;
            modelLabel.Hidden = showEmpty;
            modelValueLabel.Hidden = showEmpty;
            sensorLocationLabel.Hidden = showEmpty;
            sensorLocationValueLabel.Hidden = showEmpty;
        }

        /// <summary>
        /// Sets every value label to empty text and leaves the captions unchanged.
        /// </summary>
        public void Clear()
        {
            SetManufacturer(null);
            SetFwRevision(null);
            SetSwRevision(null);
            SetHwRevision(null);
            SetSerial(null);
            SetModel(null);
            SetLocation(null);
        }

        /// <summary>
        /// Null is shown as empty text, and the setters below follow the same rule.
        /// </summary>
        public void SetManufacturer(string value)
        {
            manufactureValueLabel.Text = value ?? "";
        }

        public void SetFwRevision(string value)
        {
            firmwareValueLabel.Text = value ?? "";
        }

        public void SetSwRevision(string value)
        {
            softwareValueLabel.Text = value ?? "";
        }

        public void SetHwRevision(string value)
        {
            hardwareValueLabel.Text = value ?? "";
        }

        public void SetSerial(string value)
        {
            serialValueLabel.Text = value ?? "";
        }

        public void SetModel(string value)
        {
            modelValueLabel.Text = value ?? "";
        }

        public void SetLocation(string value)
        {
            sensorLocationValueLabel.Text = value ?? "";
        }
    }
}
