/*
 * Round black 7×7 dot: a corner radius of half the size turns the square into a circle, and the
 * centre pivot makes its Position mark the dot's centre.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class AltitudeChartSplitMarker : UIImageView
    {
        private const float size = 7;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            MaskChildren = true;
            Size = new Vector2(size, size);
            SetCornerRadius(size / 2);
            RectTransform.pivot = new Vector2(0.5f,0.5f);
            Color = Colors.Black;
        }
    }
}
