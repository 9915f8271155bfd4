/*
 * Animates a Vector2 by applying the curve to x and y independently with one shared time
 * parameter, so both axes ease together. The result is returned boxed as object.
 */
using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    public class Vector2Animation : BaseAnimation
    {
        protected Vector2 startValue;
        protected Vector2 targetValue;

        public Vector2Animation(Vector2 startValue, Vector2 targetValue, float duration = DefaultDuration,
            Action completed = null, Interpolate curve = null) : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var parameter = GetParameter();
            var x = curve(startValue.x, targetValue.x, parameter);
            var y = curve(startValue.y, targetValue.y, parameter);
            return new Vector2(x, y);
        }
    }
}
