/*
 * Abstract rider driven by the local user's bike devices. It copies profile values from UserData,
 * reads live samples through BikeManager, and records one row per training second into
 * per-attribute ActivityValuesBuffers. Subclasses compute Speed and Distance in
 * UpdateCurrentValues, and Update then records those values together with the device readings.
 * Power metrics come from the power buffer, and Lap splits the ride at given training times.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public abstract class RealRider : Rider
    {
        public const double DefaultWeight = 70.0;
        public const double DefaultBikeWeight = 9.0;
        /// <summary>
        /// Speed cap and the largest speed change per training second, in the units of Speed;
        /// RouteRider applies both.
        /// </summary>
        public const double MaxSpeed = 20.0;
        public const double MaxSpeedChange = 1.0;
        public double BikeWeight { get; set; } = DefaultBikeWeight;

        protected BikeManager bikeManager;
        protected Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers;

        protected RealRider(UserData userData)
        {
            UserId = userData.Id;
            Name = userData.Username;
            Ftp = userData.Ftp;
            Weight = userData.Weight;
            Laps = new List<Lap>();
            Gender = userData.Gender;
            SkinColor = ColorUtils.FromHex(userData.SkinColor);
            UserColor = ColorUtils.FromHex(userData.JerseyColor);
            AvatarUrl = userData.AvatarUrl;
            bikeManager = Caliburn.Micro.IoC.Get<BikeManager>();
            samplesBuffers = new Dictionary<SydenorAttribute, ActivityValuesBuffer>();
            // The Distance buffer must exist before CheckNewAttributes runs, because SampleCount
            // reads its length.
            samplesBuffers.Add(SydenorAttribute.Speed, new ActivityValuesBuffer());
            samplesBuffers.Add(SydenorAttribute.Distance, new ActivityValuesBuffer());
            CheckNewAttributes();
        }

        public double Distance { get; protected set; }

        #region Activity Values

        /// <summary>
        /// These four metrics return NaN unless a power buffer exists, that is, unless the device
        /// set reported power at some check.
        /// </summary>
        public double NormalizedPower
        {
            get
            {
                if (SupportAttribute(SydenorAttribute.Power))
                    return PowerBuffer.GetNormalizedPower();
                return double.NaN;
            }
        }

        public double TrainingStressScore
        {
            get
            {
                if (SupportAttribute(SydenorAttribute.Power))
                    return PowerBuffer.GetTrainingStressScore(Ftp);
                return double.NaN;
            }
        }

        public double IntesityFactor
        {
            get
            {
                if (SupportAttribute(SydenorAttribute.Power))
                    return PowerBuffer.GetIntesityFactor(Ftp);
                return double.NaN;
            }
        }

        public double Work
        {
            get
            {
                if (SupportAttribute(SydenorAttribute.Power))
                    return PowerBuffer.GetWork();
                return double.NaN;
            }
        }

        #endregion

        public List<Lap> Laps { get; private set; }

        public Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers
        {
            get { return samplesBuffers; }
        }

        public ActivityPowerBuffer PowerBuffer
        {
            get { return GetSamplesBuffer(SydenorAttribute.Power) as ActivityPowerBuffer; }
        }

        /// <summary>
        /// Number of rows recorded so far, read from the Distance buffer, which every row extends.
        /// </summary>
        private int SampleCount
        {
            get { return samplesBuffers[SydenorAttribute.Distance].Count; }
        }

        /// <summary>
        /// Distance and Speed come from the rider model. Other attributes read the current device
        /// sample and give NaN when it is missing or fails TrainingSampleValidator.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Distance)
                return Distance;

            if (attribute == SydenorAttribute.Speed)
                return Speed;

            var sample = bikeManager.GetSample(attribute);
            if (sample != null && TrainingSampleValidator.IsValid(sample))
                return sample.Value;
            return double.NaN;
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return samplesBuffers.ContainsKey(attribute);
        }

        public ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute)
        {
            ActivityValuesBuffer buffer;
            if (samplesBuffers.TryGetValue(attribute, out buffer))
                return buffer;
            return null;
        }

        /// <summary>
        /// Each lap starts where the previous one ended, or at time and distance 0 for the first.
        /// For example, the second call creates "Lap 2", running from lap 1's end to trainingTime
        /// and the current Distance.
        /// </summary>
        public Lap Lap(double trainingTime)
        {
            double startTime = 0.0, startDistance = 0.0;
            if (Laps.Count > 0)
            {
                Lap lastLap = Laps.Last();
                startTime = lastLap.EndTime;
                startDistance = lastLap.EndDistance;
            }

            var endTime = trainingTime;
            var endDistance = Distance;
            Lap lap = new Lap(string.Format("Lap {0}", Laps.Count + 1), startTime, endTime, startDistance, endDistance);
            Laps.Add(lap);
            return lap;
        }

        /// <summary>
        /// Every value, NaN included, is passed to its buffer's Add.
        /// </summary>
        protected void AddCurrentValuesToBuffers()
        {
            // fill all buffers
            foreach (var attr in samplesBuffers.Keys)
            {
                var value = GetCurrentValue(attr);
                samplesBuffers[attr].Add(value);
            }
        }

        /// <summary>
        /// Runs the base update first so Speed and Distance are current. It then records at most
        /// one row per call, and only while the rows lag the whole seconds elapsed: at 3.7 s with 3
        /// rows nothing is added, and at 4.0 s a fourth row is. Skipped seconds are caught up one
        /// row per call.
        /// </summary>
        public override void Update(double trainingTime)
        {
           
            base.Update(trainingTime);

            if (SampleCount < (int)trainingTime)
            {
                //check for new attributes
                CheckNewAttributes();

                // fill buffers
                AddCurrentValuesToBuffers();
            }
        }

        /// <summary>
        /// Adds a final row without the per-second check.
        /// </summary>
        public virtual void Finish(double trainingTime)
        {
            // fill buffers
            AddCurrentValuesToBuffers();
        }

        /// <summary>
        /// Buffers are only ever added, never removed, for attributes the device set newly
        /// supports. Power gets an ActivityPowerBuffer so that the cast in PowerBuffer succeeds.
        /// Each new buffer receives the current row count.
        /// </summary>
        private void CheckNewAttributes()
        {
            foreach (var attr in bikeManager.DeviceSet.SupportedAttributes.Where(x => !samplesBuffers.ContainsKey(x)))
            {
                if (attr == SydenorAttribute.Power)
                    samplesBuffers.Add(attr, new ActivityPowerBuffer(SampleCount));
                else
                    samplesBuffers.Add(attr, new ActivityValuesBuffer(SampleCount));
            }
        }
    }
}
