/*
 * Lets the user drag the main rider pin along the altitude profile with the mouse. On a left press
 * it raycasts the UI for the first object tagged as draggable. While dragging, it clamps the mouse
 * x to the screen and converts it to a route distance. It then places the pin on the altitude
 * curve, refreshes the distance label and reports the distance through the chart controller. The
 * chart's MainRiderDragging flag is shared with TrainingAltitudeChartView.PositionRider, which
 * stops moving the main pin while a drag is in progress. Nothing happens once the main rider is at
 * the finish.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPositionDragger : MonoBehaviour
    {
        public TrainingAltitudeChartView AltitudeChart { get; set; }

        public const string DragableTag = "Dragable";

        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
        private bool isDragging;
        private Transform draggedPin;

        private void Update()
        {
            if (AltitudeChart == null)
                return;

            if (AltitudeChart.MainRiderAtFinish)
                return;

            if (Input.GetMouseButtonDown(0))
            {
                draggedPin = GetObjectUnderMouse();
                isDragging = draggedPin != null;
                // Tells the chart to stop repositioning the main pin from rider updates during the
                // drag.
                AltitudeChart.MainRiderDragging = isDragging;
            }


            if (isDragging)
            {

                float minX = Input.mousePosition.x;


                if (minX < 0)
                {
                    minX = 0;
                }

                if (minX > Screen.width)
                {
                    minX = Screen.width;
                }

                // Converts screen pixels to chart units and then to distance. Example: a
                // 1920-pixel screen, an 800-unit chart and a mouse at 960 give 400.
                // PositionToDistance then returns half the route length.
                var newDistance = AltitudeChart.PositionToDistance(minX * AltitudeChart.Width / Screen.width);

                var normalizedAltitude = AltitudeChart.NormalizedAltitude(newDistance);
                
                // Gives a non-positive offset from the chart top. With a height of 100 and a
                // normalized altitude of 0.3, the offset is −70; an altitude of 1 gives 0.
                var posY = AltitudeChart.Height * normalizedAltitude - AltitudeChart.Height;

                draggedPin.localPosition = new Vector3(minX * AltitudeChart.Width / Screen.width, (float)posY);

                // The dragger is added to the main pin's own GameObject, so this finds that pin's
                // view.
                GetComponent<MainRiderPinWithDistanceInfoView>().UpdateDistance(newDistance);
                (AltitudeChart.Controller as TrainingAltitudeChartController)?.MainRiderPositionChangedAction?.Invoke(newDistance);
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (draggedPin != null)
                {
                    isDragging = false;
                    AltitudeChart.MainRiderDragging = false;
                    draggedPin = null;
                }
            }
        }

        private Transform GetObjectUnderMouse()
        {
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            EventSystem.current.RaycastAll(pointerData, raycastResults);

            if (raycastResults.Count > 0)
            {
                // If no hit carries the tag, FirstOrDefault yields a default RaycastResult whose
                // gameObject is null, which the next check handles.
                var hitObject = raycastResults.FirstOrDefault(rr => rr.gameObject.tag == DragableTag).gameObject;
                if (hitObject == null)
                    return null;

                return hitObject.transform;
            }

            return null;
        }
    }
}
