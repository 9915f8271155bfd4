/*
 * Input field that flags an error with an orange frame around itself and a message on a chosen
 * side. SetError shows or hides both and requests layout. The frame sprite is built from the
 * field's corner radii the first time an error is shown. LayoutChildren makes the frame slightly
 * larger than the field and places the label according to ErrorLabelLocation.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Common {
    public class UIErrorHighlightedInputField : UIInputField {
        public enum ErrorLocation {
            Above,
            Bellow,
            Left,
            Right
        }
        public ErrorLocation ErrorLabelLocation { get; set; } = ErrorLocation.Bellow;

        private const int errorMessageHorizontalOffset = 15;

        public UIView BorderView { get; private set; }
        public UILabel ErrorLabel { get; private set; }
        const float BorderWidth = 2;

        public void SetError (bool error, string text = null) {
            // The frame sprite is built only on the first error. Later calls just toggle
            // visibility, so after changing CornerRadius, call UpdateBorder to rebuild it.
            if (error && BorderView.BackgroundSprite == null) {
                UpdateBorder();
            }
            BorderView.Hidden = !error;
            ErrorLabel.Text = text;
            ErrorLabel.Hidden = !error;
            NeedsLayoutChildren = true;
        }

        public void UpdateBorder () {
            Vector4 cornerOffset = new Vector4(
                Math.Sign(CornerRadius.x),
                Math.Sign(CornerRadius.y),
                Math.Sign(CornerRadius.z),
                Math.Sign(CornerRadius.w));
            // cornerOffset*2/2 equals cornerOffset, so each positive radius grows by one:
            // (8,8,0,0) becomes (9,9,0,0).
            Vector4 borderCornerRadius = CornerRadius + cornerOffset * 2 / 2;
            BorderView.BackgroundSprite = PeldaRia.Utils.UIUtils.CreateSprite(borderCornerRadius, BorderWidth);
            // Sliced, so the frame sprite stretches to any field size while keeping its corners.
            BorderView.ImageComponent.type = Image.Type.Sliced;
        }

        protected override void Initialize () {
            base.Initialize();

            BorderView = UIRect.Create<UIView>(transform, "BorderView");
            BorderView.BackgroundColor = Colors.Orange;

            ErrorLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            ErrorLabel.name = "ErrorLabel";
            ErrorLabel.Color = Colors.DarkOrange;

            // Starts with no message and with both frame and label hidden.
            SetError(false, null);
        }

        protected override void LayoutChildren () {
            base.LayoutChildren();

            // With a border width of 2, the frame is 1 larger beyond each edge once centred; a
            // 200x40 field gets a 202x42 frame.
            BorderView.Size = Size + new Vector2(BorderWidth, BorderWidth);
            BorderView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            ErrorLabel.TrimSize();

            switch (ErrorLabelLocation) {
                case ErrorLocation.Above: {
                        ErrorLabel.Layout(0.5f, 0, 0.5f, 1f, 0, 0, 0, 0);
                        break;
                    }
                case ErrorLocation.Bellow: {
                        ErrorLabel.Layout(0.5f, 1, 0.5f, 0, 0, 0, 0, 0);
                        break;
                    }
                case ErrorLocation.Right: {
                        // Side placements push the label a further 15 away from the field.
                        ErrorLabel.Layout(1, 0.5f, 0, 0.5f, 0, 0, 0, 0);
                        ErrorLabel.Left += errorMessageHorizontalOffset;
                        break;
                    }
                case ErrorLocation.Left: {
                        ErrorLabel.Layout(0, 0.5f, 1, 0.5f, 0, 0, 0, 0);
                        ErrorLabel.Right -= errorMessageHorizontalOffset;
                        break;
                    }
            }
        }
    }
}
