/*
 * Draws a row of rounded cells, one per career task, colouring the first completedTasks cells with
 * the career colour and the rest dark gray.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
namespace Sydenor.UI.Common
{
    public class CareerProgressView : UIView
    {
        private static readonly Color incompleteColor = Colors.DarkGray;
        private HorizontalLayoutGroup layout;
        protected override void Initialize()
        {
            base.Initialize();
            layout = AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 10;
        }
        public void Set(int careerTaskCount, int completedTasks, Color careerColor)
        {
            // Cells are built only once; later calls return early and leave the existing count and
            // colours unchanged.
            if (transform.childCount > 0) {
                return;
            }
            for (var i = 0; i < careerTaskCount; ++i) {
                CreateProgressCell(i < completedTasks ? careerColor : incompleteColor);
            }
        }
        private UIView CreateProgressCell(Color color)
        {
            var cell = UIRect.Create<UIView>(transform);
            // The radius comes from this view's height, e.g. a height of 20 gives 9.9 and nearly
            // round ends.
            cell.SetCornerRadius(Height / 2 - 0.1f);
            cell.BackgroundColor = color;
            return cell;
        }
    }
}
