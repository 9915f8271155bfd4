/*
 * Base for time-based tweens: the constructor stamps Time.time, and GetParameter turns elapsed
 * time into a value in [0, 1] that subclasses pass to the curve, which is Mathf.SmoothStep by
 * default. Completed is only exposed and is never invoked here.
 */
using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    public abstract class BaseAnimation
    {
        public delegate float Interpolate(float a, float b, float t);

        public const float DefaultDuration = 0.3f;

        protected float startTime;
        protected float duration;
        protected System.Action completed;
        protected Interpolate curve;

        protected BaseAnimation(float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
        {
            startTime = Time.time;
            this.duration = duration;
            this.completed = completed;
            this.curve = curve ?? Mathf.SmoothStep;
        }

        public abstract object GetValue();

        public System.Action Completed => completed;

        public bool IsFinished => Time.time > startTime + duration;

        protected float GetParameter()
        {
            // A zero or negative duration jumps straight to 1; e.g. 0.15 s into 0.3 s gives 0.5.
            if (duration <= 0) return 1;
            return Mathf.Clamp01((Time.time - startTime) / duration);
        }
    }
}
