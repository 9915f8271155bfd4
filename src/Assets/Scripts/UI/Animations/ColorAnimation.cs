/*
 * Animates a Color from startValue to targetValue by running the shared curve separately on red,
 * green, blue and alpha with the one time parameter. GetValue returns the Color boxed as object,
 * so callers cast it back.
 */
using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    public class ColorAnimation : BaseAnimation
    {
        protected Color startValue;
        protected Color targetValue;

        public ColorAnimation(Color startValue, Color targetValue, float duration = DefaultDuration,
            Action completed = null, Interpolate curve = null) : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var parameter = GetParameter();
            var r = curve(startValue.r, targetValue.r, parameter);
            var g = curve(startValue.g, targetValue.g, parameter);
            var b = curve(startValue.b, targetValue.b, parameter);
            var a = curve(startValue.a, targetValue.a, parameter);
            return new Color(r, g, b, a);
        }
    }
}
