/*
 * Extends the main rider pin with a rounded black panel that shows the rider's route distance and
 * its unit. The pin is tagged so MainRiderPositionDragger can pick it up with the mouse. It also
 * supports keyboard or gamepad editing. While its button is the selected UI object, Submit toggles
 * an edit mode in which the pin is enlarged and half-transparent. In edit mode the Horizontal axis
 * sends distance offsets through the controller's PerformDistanceChangeAction. Cancel, or losing
 * selection, ends edit mode. The chart view and the dragger both call UpdateDistance to refresh
 * the label.
 */
using System;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinWithDistanceInfoView : MainRiderPinView
    {
        private const int distancePanelWidth = 70;
        private const int distancePanelHeight = 20;
        private UIView distanceBackground;
        private UIRect distanceWrapper;
        private UILabel distanceLabel;
        private UILabel unitsLabel;
        private HorizontalLayoutGroup distanceLayout;
        private MainRiderPinController controller;
        private bool distanceEditMode;
        /// <summary>
        /// Set true on each frame the button is selected without a Submit press. It is cleared when
        /// the mode toggles, and together with the timestamp it decides whether a quick repeat
        /// Submit is ignored.
        /// </summary>
        private bool distanceEditModeBreak;
        /// <summary>
        /// Starts at MinValue, so the first Submit yields a huge elapsed time and always toggles.
        /// </summary>
        private DateTime distanceEditModeChangeTimestamp = DateTime.MinValue;

        protected override void Initialize()
        {
            base.Initialize();

            controller = AddComponent<MainRiderPinController>();

            tag = MainRiderPositionDragger.DragableTag;

            distanceBackground = Create<UIView>(transform);
            distanceBackground.Size = new Vector2(distancePanelWidth, distancePanelHeight);
            distanceBackground.BackgroundColor = Colors.Black;
            // A radius of half the height (10 of 20) gives the panel fully rounded ends.
            distanceBackground.SetCornerRadius(distanceBackground.Height / 2f);

            distanceWrapper = Create<UIRect>(distanceBackground.transform);
            distanceWrapper.Height = distancePanelHeight;

            distanceLayout = distanceWrapper.AddComponent<HorizontalLayoutGroup>();
            distanceLayout.childControlHeight = false;
            distanceLayout.childControlWidth = false;
            distanceLayout.childAlignment = TextAnchor.MiddleCenter;
            distanceLayout.spacing = 4f;
            // Sizing the wrapper to its minimum width makes it as wide as the two labels plus the
            // 4-unit spacing, and keeps that group centred.
            var fitter = distanceWrapper.AddComponent<UnityEngine.UI.ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

            distanceLabel =
                Sydenor.UI.Factories.LabelFactory.Create(distanceWrapper.transform, "17.2", 14, FontTypeFace.Monospaced);
            distanceLabel.Color = Colors.White;
            unitsLabel =
                Sydenor.UI.Factories.LabelFactory.Create(distanceWrapper.transform, "km", 12,
                    FontTypeFace.Proportional);
            unitsLabel.Color = Colors.LightGray;

            AddComponent<MouseOverPointer>();
        }

        public void UpdateDistance(double distance)
        {
            // Element 0 of the result is the formatted number and element 1 is the unit, using the
            // controller's unit system. Trimming both labels and flagging a relayout re-centres
            // the group and re-clamps the panel on the next layout pass.
            var parts = Sydenor.Utils.Units.FormatDistanceParts(distance, controller.UnitSystem);
            distanceLabel.Text = parts[0];
            distanceLabel.TrimSize();
            unitsLabel.Text = parts[1];
            unitsLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            distanceBackground.Layout(.5f, 0f, .5f, 1.25f, 0, 0, 0, 0);
            distanceWrapper.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);
            AdjustDistanceWrapperPosition();
        }

        private void AdjustDistanceWrapperPosition()
        {
            // 35 is half the 70-unit panel width, so this is the panel's left edge in parent
            // units. Example at scale 1 with a 1920-pixel screen: a pin at x 1900 gives 1865, and
            // 1865 + 70 = 1935 exceeds 1920. The second branch then sets the panel's local x to
            // 1920 − 1900 − 70 = −50.
            float backgroundX = transform.localPosition.x - 35;
            if (backgroundX * UIUtils.GetScale() < 0)
            {
                var backgroundPos = distanceBackground.transform.localPosition;
                // Setting the offset to minus the pin's x puts the panel at the parent's x 0.
                backgroundPos.x = -transform.localPosition.x;
                distanceBackground.transform.localPosition = backgroundPos;
            }
            else if ((backgroundX + distancePanelWidth) * UIUtils.GetScale() > Screen.width)
            {
                var backgroundPos = distanceBackground.transform.localPosition;
                backgroundPos.x = Screen.width / UIUtils.GetScale() - transform.localPosition.x - distancePanelWidth;
                distanceBackground.transform.localPosition = backgroundPos;
            }
        }

        protected override void Update()
        {
            base.Update();

            // All keyboard handling applies only while this pin's button is the selected UI
            // object.
            if (EventSystem.current.currentSelectedGameObject == Button.ButtonComponent.gameObject)
            {
                //workaround fix - Submit button is keep performing until any other input key is pressed
                if (Input.GetButtonDown("Submit"))
                {
                    // A press that comes under 0.2 s after the last toggle is dropped when a frame
                    // without Submit has passed in between. The diff >= 0 check stops a clock
                    // going backwards from matching.
                    var diff = DateTime.UtcNow.Subtract(distanceEditModeChangeTimestamp).TotalSeconds;
                    if (diff < 0.2f && diff >= 0f && distanceEditModeBreak)
                    {
                        return;
                    }

                    distanceEditModeChangeTimestamp = DateTime.UtcNow;
                    distanceEditModeBreak = false;
                    distanceEditMode = !distanceEditMode;
                    if (distanceEditMode)
                    {
                        var color = Colors.Blue;
                        // 42.9 × 49.5 is 1.1 times the normal 39 × 45 size, marking edit mode
                        // together with the 0.5 alpha.
                        Size = new Vector2(42.9f, 49.5f);
                        color.a = 0.5f;
                        SetColor(color);
                    }
                    else
                    {
                        Size = new Vector2(width, height);
                        SetColor(Colors.Blue);
                    }
                }
                else
                {
                    //resume button response
                    distanceEditModeBreak = true;
                }

                // Cancel only leaves edit mode; it never enters it.
                if (Input.GetButtonDown("Cancel") && distanceEditMode)
                {
                    distanceEditMode = false;
                    Size = new Vector2(width, height);
                        SetColor(Colors.Blue);
                }

                // The axis value is scaled by frame time and 0.25. For example, full deflection at
                // 60 fps gives 1 × 0.0167 × 0.25 ≈ 0.0042 per frame. The chart view multiplies
                // this by the route length, so holding the axis moves about a quarter of the route
                // per second.
                float horizontalOffset = Input.GetAxis("Horizontal") * Time.deltaTime * 256 / 1024;
                if (horizontalOffset != 0 && distanceEditMode)
                {
                    controller.PerformDistanceChangeAction?.Invoke(horizontalOffset);
                    return;
                }
            }
            else if (distanceEditMode)
            {
                // Losing selection while editing restores the normal size and colour, so the pin
                // never stays in edit mode when deselected.
                distanceEditMode = false;
                Size = new Vector2(width, height);
                SetColor(Colors.Blue);
            }
        }
    }
}
