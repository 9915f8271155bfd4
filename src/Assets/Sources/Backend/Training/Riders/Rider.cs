/*
 * Base for all riders. Update measures both wall-clock time, from Clock.Now, and training time
 * since the previous call, then hands both deltas to the subclass's UpdateCurrentValues, which
 * derives Speed and the other values.
 */
using PeldaRia.Utils.Clocks;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders
{
    public abstract class Rider : IRider
    {
        #region Rider info

        public int Id { get; set; }

        public int UserId { get; set; }

        public string Name { get; set; }

        public UserGender Gender { get; protected set; }

        #endregion

        public double Speed { get; protected set; }

        public double TrainingTime { get; private set; }

        public Color SkinColor { get; protected set; }

        public Color UserColor { get; protected set; }

        public double Ftp { get; protected set; }

        public double Weight { get; protected set; }

        public string AvatarUrl { get; protected set; }

        protected double lastUpdateTime;
        protected double deltaUpdateTrainingTime;

        /// <summary>
        /// A lastUpdateTime of 0 marks the first call, whose wall delta is 0. TrainingTime starts
        /// at 0, so the first training delta equals trainingTime; the delta is negative if training
        /// time goes back.
        /// </summary>
        public virtual void Update(double trainingTime)
        {
            var currentTime = Clock.Now.TotalSeconds;
            var deltaUpdateTime = lastUpdateTime > 0.0 ? currentTime - lastUpdateTime : 0.0;
            lastUpdateTime = currentTime;

            deltaUpdateTrainingTime = trainingTime - TrainingTime;
            TrainingTime = trainingTime;
            UpdateCurrentValues(deltaUpdateTime, deltaUpdateTrainingTime);
        }

        public abstract bool SupportAttribute(SydenorAttribute attribute);

        public abstract double GetCurrentValue(SydenorAttribute attribute);

        protected abstract void UpdateCurrentValues(double deltaTime, double deltaTrainingTime);
    }
}
