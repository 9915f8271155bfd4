/*
 * Uses the same scheme as the other BaseAnimation subclasses for a Vector3: x, y and z each pass
 * through the curve with the one time parameter. After the duration the parameter stays at 1, so
 * with SmoothStep GetValue keeps returning targetValue.
 */
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    public class Vector3Animation : BaseAnimation
    {
        protected Vector3 startValue;
        protected Vector3 targetValue;


        public Vector3Animation(Vector3 startValue, Vector3 targetValue, float duration = DefaultDuration,
            System.Action completed = null, Interpolate curve = null) : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var parameter = GetParameter();
            var x = curve(startValue.x, targetValue.x, parameter);
            var y = curve(startValue.y, targetValue.y, parameter);
            var z = curve(startValue.z, targetValue.z, parameter);
            return new Vector3(x, y, z);
        }
    }
}
