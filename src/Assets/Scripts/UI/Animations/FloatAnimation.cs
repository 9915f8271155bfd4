/*
 * Simplest BaseAnimation: GetValue applies the curve to the start and target floats at the current
 * time parameter and returns the result boxed as object.
 */
using System;

namespace PeldaRia.UI.Animations
{
    public class FloatAnimation : BaseAnimation
    {
        protected float startValue;
        protected float targetValue;

        public FloatAnimation(float startValue, float targetValue, float duration = DefaultDuration,
            Action completed = null, Interpolate curve = null) : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var parameter = GetParameter();
            return curve(startValue, targetValue, parameter);
        }
    }
}
