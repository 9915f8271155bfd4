/*
 * Assigns one sample source to each role (power, heart rate, cadence) and merges their device
 * samples into one stream. Setting a role subscribes to the devices of the new source that no
 * other role already uses, and clearing it unsubscribes those devices. When a device raises a
 * sample, it is kept only if the sender is the source mapped for that sample's role and the
 * validator accepts it. The latest kept sample per attribute is stored and re-raised through a
 * weak event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.DeviceSet
{
    public class BikeDeviceSet : ISampleSourceSerializable<BikeDeviceSetData>
    {
        public event EventHandler<TrainingSample> SampleChanged
        {
            add
            {
                sampleChanged += value;
            }

            remove
            {
                sampleChanged -= value;
            }
        }

        /// <summary>
        /// Maps each role (Power, HeartRate, Cadence) to its current source; one source may fill
        /// several roles.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, ISampleSourceSerializable> sampleSourceMapping = new Dictionary<SydenorAttribute, ISampleSourceSerializable>();
        /// <summary>
        /// Holds the latest accepted sample per attribute, replaced by each newer valid sample.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();

        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;

        public IEnumerable<TrainingSample> CurrentValues => this.values.Values.ToArray();
        public IEnumerable<SydenorAttribute> SupportedAttributes => this.SourceDevices.SelectMany(device => device.SupportedAttributes).Distinct();
        public IEnumerable<BaseDevice> SourceDevices
        {
            get
            {
                // Collects the devices of all mapped sources plus the resistance controller's
                // device, removing duplicates so a device serving two roles appears once.
                var result = this.sampleSourceMapping.Values.SelectMany(s => s.SourceDevices).ToList();
                if (this.ResistanceController != null)
                {
                    result.Add(this.ResistanceController.Device);
                }
                return result.Distinct().ToArray();
            }
        }

        public SampleSourceType Type => SampleSourceType.BikeDeviceSet;
        public bool ReadyForTraining => this.PowerSource != null;
        public bool IsPowerFromSpeed => this.PowerSource?.Type == SampleSourceType.ClassicTrainer;

        public ISampleSourceSerializable PowerSource
        {
            get => GetSourceInternal(SydenorAttribute.Power);
            internal set => SetSourceInternal(value, SydenorAttribute.Power);
        }
        public ISampleSourceSerializable HeartRateSource
        {
            get => GetSourceInternal(SydenorAttribute.HeartRate);
            internal set => SetSourceInternal(value, SydenorAttribute.HeartRate);
        }
        public ISampleSourceSerializable CadenceSource
        {
            get => GetSourceInternal(SydenorAttribute.Cadence);
            internal set => SetSourceInternal(value, SydenorAttribute.Cadence);
        }

        public ResistanceController ResistanceController { get; internal set; }

        public BikeDeviceSetData ToData() => BikeDeviceSetData.From(this);

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return this.values.GetValueOrDefault(attribute, null);
        }

        private ISampleSourceSerializable GetSourceInternal(SydenorAttribute type)
        {
            return this.sampleSourceMapping.GetValueOrDefault(type, null);
        }

        /// <summary>
        /// Null clears the role. Otherwise any source already in the role is detached first, so its
        /// device subscriptions are dropped before the new source is attached.
        /// </summary>
        private void SetSourceInternal(ISampleSourceSerializable source, SydenorAttribute type)
        {
            if (source == null)
            {
                RemoveSourceInternal(GetSourceInternal(type), type);
                return;
            }
            if (this.sampleSourceMapping.ContainsKey(type))
            {
                RemoveSourceInternal(GetSourceInternal(type), type);
            }
            AddSourceInternal(source, type);
        }

        private List<BaseDevice> RemovedSampleSourceDevices(ISampleSource source)
        {
            return DevicesDiff(source);
        }

        private List<BaseDevice> AddedSampleSourceDevices(ISampleSource source)
        {
            return DevicesDiff(source);
        }


        /// <summary>
        /// Returns this source's devices that no mapped source uses. Removal calls it after taking
        /// the role out of the mapping, and adding calls it before putting the role in, so both get
        /// the devices used only by this source. For example, a device feeding both power and
        /// cadence is not unsubscribed when power is cleared and is not subscribed twice when
        /// cadence is set.
        /// </summary>
        private List<BaseDevice> DevicesDiff(ISampleSource source)
        {
            var result = new List<BaseDevice>(this.sampleSourceMapping.Count);
            var mappingDevices = this.sampleSourceMapping.Values.SelectMany(s => s.SourceDevices).ToList();
            result.AddRange(source.SourceDevices.Where(d => !mappingDevices.Contains(d)).ToList());
            return result;
        }

        /// <summary>
        /// Does nothing when the role was not mapped. The entry is removed before the diff, so only
        /// devices that no other role uses lose their subscription.
        /// </summary>
        private void RemoveSourceInternal(ISampleSource source, SydenorAttribute type)
        {
            if (!this.sampleSourceMapping.Remove(type) || source == null)
            {
                return;
            }
            var sampleSourceDevices = RemovedSampleSourceDevices(source);
            if (sampleSourceDevices.Count > 0)
            {
                sampleSourceDevices
                    .ForEach(d => d.SampleChanged -= DeviceSampleChanged);
            }
        }

        private void AddSourceInternal(ISampleSourceSerializable source, SydenorAttribute type)
        {
            if (source == null)
            {
                return;
            }
            var sampleSourceDevices = AddedSampleSourceDevices(source);
            // Must follow AddedSampleSourceDevices: inserting first would count the new source's
            // own devices as already used, and none would be subscribed.
            this.sampleSourceMapping[type] = source;
            if (sampleSourceDevices.Count > 0)
            {
                sampleSourceDevices
                    .ForEach(d => d.SampleChanged += DeviceSampleChanged);
            }
        }

        /// <summary>
        /// Keeps a sample only when the sender is the source mapped for its role and the validator
        /// passes against the current clock. A kept sample replaces the stored value and is
        /// re-raised to this set's listeners.
        /// </summary>
        private void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            if (!IsValidSourceForSample((ISampleSource)sender, sample.Type))
            {
                return;
            }
            if (!TrainingSampleValidator.IsValid(sample, Clock.Now))
            {
                return;
            }
            this.values[sample.Type] = sample;
            this.sampleChanged?.Call(this, sample);
        }

        private bool IsValidSourceForSample(ISampleSource source, SydenorAttribute type)
        {
            var sampleSourceType = MapToSampleSourceType(type);
            return this.sampleSourceMapping.ContainsKey(sampleSourceType) && this.sampleSourceMapping[sampleSourceType].Equals(source);
        }

        /// <summary>
        /// Power-related attributes such as PowerBalance or VectorAngle are checked against the
        /// Power role. Every other attribute maps to itself, so a Cadence sample is checked against
        /// CadenceSource.
        /// </summary>
        private static SydenorAttribute MapToSampleSourceType(SydenorAttribute type)
        {
            if (type == SydenorAttribute.PowerBalance ||
                type == SydenorAttribute.PowerToothSize ||
                type == SydenorAttribute.VectorAngle ||
                type == SydenorAttribute.VectorMagnitude)
            {
                return SydenorAttribute.Power;
            }
            return type;
        }
    }
}
