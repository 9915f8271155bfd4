/*
 * Runs one training session for a single main rider and snapshots it into activity records. Start,
 * Pause, Resume and Finish move State through Prepared, Running, Paused and Finished, and each
 * call is refused when the current state does not allow it. Update is the per-tick entry point: it
 * advances the rider, lets the subclass drive trainer resistance, and periodically saves a backup.
 * Saves are chained through one stored task so they run one after another. When a finished session
 * is long enough it is saved and handed to the activity manager for import, whose progress
 * messages are matched back by local id.
 */
using AiUnity.Common.InternalLog;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Timer = Sydenor.Backend.Training.Timer.TrainingTimer;

namespace Sydenor.Backend.Training
{
    public abstract class BaseTraining<T> : IHandle<ActivityImportRefreshedMessage> where T : RealRider
    {
        private static readonly AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

        protected const int MainRiderId = 1;
        protected const double MinSetResistanceInterval = 1;
        public const int ActivityBackupInterval = 30;
        public const int ActivityMinDuration = 30;

        /// <summary>
        /// Starts as an empty lambda, so the State setter can invoke it without a null check.
        /// </summary>
        public event Action StateChanged = () => { };

        public TrainingState State
        {
            get { return state; }
            private set
            {
                // StateChanged fires only on a real change, so assigning the current state again
                // raises nothing.
                if (value != state)
                {
                    state = value;
                    StateChanged();
                }
            }
        }

        public DateTime StartTimeUtc { get; protected set; }

        public Timer.TrainingTimer Timer { get; private set; }

        public double Time
        {
            get { return Timer.Time; }
        }

        /// <summary>
        /// While the session is active this reads live from the timer; after Finish it returns the
        /// value frozen at that moment.
        /// </summary>
        public double TotalTime
        {
            get
            {
                if (!IsFinished)
                    return Timer.TotalTime;
                else
                    return totalTime;
            }
        }

        public bool IsPrepared { get { return State == TrainingState.Prepared; } }
        public bool IsRunning { get { return State == TrainingState.Running; } }
        public bool IsPaused { get { return State == TrainingState.Paused; } }
        public bool IsFinished { get { return State == TrainingState.Finished; } }

        public bool InProgress { get { return IsRunning || IsPaused; } }

        public T MainRider { get; protected set; }
        public List<Pause> Pauses { get; private set; }

        public ActivityImportData ActivityImport { get; private set; }

        /// <summary>
        /// Subclasses assign MainRider in their own constructors, so MainRider is still null while
        /// this constructor runs.
        /// </summary>
        protected BaseTraining()
        {
            messenger = IoC.Get<IEventAggregator>();
            bikeManager = IoC.Get<BikeManager>();
            activityManager = IoC.Get<IActivityManager>();
            // Subscribes on the UI thread so ActivityImportRefreshedMessage handling happens
            // there.
            messenger.SubscribeBeginOnUIThread(this);
            Pauses = new List<Pause>();
            Timer = new Timer.TrainingTimer();
            State = TrainingState.Prepared;
        }

        ~BaseTraining()
        {
            messenger.Unsubscribe(this);
        }

        public virtual bool Start()
        {
            if (!IsPrepared)
                return false;

            StartTimeUtc = DateTime.UtcNow;
            Timer.Start();
            State = TrainingState.Running;
            return true;
        }

        public bool Pause()
        {
            if (!IsRunning)
                return false;

            Timer.Pause();

            State = TrainingState.Paused;

            return true;
        }

        public bool Resume()
        {
            if (!IsPaused)
                return false;

            double startPauseTime = Timer.LastPauseTime;
            // Pause length is the timer's total time minus the total time recorded when the pause
            // began, e.g. paused at 100 s and resumed at 130 s gives 30 s. These values are read
            // before Timer.Resume is called.
            double duration = Timer.TotalTime - Timer.LastPauseTotalTime;
            Pause p = new Pause(startPauseTime, duration);
            Pauses.Add(p);
            Timer.Resume();

            State = TrainingState.Running;

            return true;
        }

        public bool Finish()
        {
            if (!IsRunning && !IsPaused)
                return false;

            // Captured before the timer is paused so TotalTime keeps returning this value once
            // State is Finished.
            totalTime = Timer.TotalTime;

            Timer.Pause();
            State = TrainingState.Finished;

            MainRider.Finish(Time);

            // Sessions shorter than ActivityMinDuration (30 s of Time) are not saved or imported
            // at all.
            if (Time >= ActivityMinDuration)
            {
                // SaveActivity is started without awaiting it, so Finish returns before the save
                // and import complete.
                SaveActivity(true);
            }

            return true;
        }

        public virtual Lap Lap()
        {
            return MainRider.Lap(Time);
        }

        protected abstract void UpdateResistance();

        /// <summary>
        /// Order matters: riders are advanced first, so the resistance step and the backup snapshot
        /// see this tick's rider values.
        /// </summary>
        public virtual void Update()
        {
            UpdateRiders();
            UpdateResistance();
            BackupActivityIfNeeded();
        }

        protected virtual void UpdateRiders()
        {
            if (!InProgress)
                return;

            MainRider.Update(Time);
        }

        /// <summary>
        /// A backup is taken once whole seconds of Time exceed the last backup by more than
        /// ActivityBackupInterval. Starting from 0, (int)Time must reach 31 before 0 &lt; 31 - 30
        /// holds; the next backup then comes at 62.
        /// </summary>
        protected void BackupActivityIfNeeded()
        {
            if (lastActivityBackupTime < (int)Time - ActivityBackupInterval)
            {
                SaveActivity();
                lastActivityBackupTime = (int)Time;
            }
        }

        /// <summary>
        /// Builds a full snapshot from the current rider, pause list and device set. Both periodic
        /// backups and the final save use it, and subclasses extend it.
        /// </summary>
        public virtual ActivityData CreateActivity()
        {
            ActivityData activity = new ActivityData();
            // Carries the ids from earlier saves and imports, so repeated snapshots of one session
            // share the same ids.
            activity.LocalId = this.activityLocalId;
            activity.Id = this.activityId;
            if (bikeManager.DeviceSet.ResistanceController != null)
            {
                activity.DeviceName = bikeManager.DeviceSet.ResistanceController.Device.Name;
            }
            else
            {
                // With no resistance controller the name comes from the first power source device,
                // and First throws if that list is empty.
                activity.DeviceName = bikeManager.DeviceSet.PowerSource.SourceDevices.First().Name;
            }
            activity.UserId = MainRider.UserId;
            activity.ActivityType = ActivityType.Normal;
            activity.StartTimeUtc = StartTimeUtc;
            activity.Distance = MainRider.Distance;
            activity.TotalTime = TotalTime;
            activity.CurrentFormula = true;
            activity.Laps = new List<ActivityLapData>();
            foreach (Lap lap in MainRider.Laps)
            {
                activity.Laps.Add(new ActivityLapData(lap.Name, lap.StartTime, lap.EndTime, lap.StartDistance, lap.EndDistance));
            }
            activity.Pauses = new List<ActivityPauseData>();
            foreach (Pause pause in Pauses)
            {
                activity.Pauses.Add(new ActivityPauseData(pause.StartTime, pause.Duration));
            }
            activity.Statistic = new ActivityStatisticData();
            activity.Statistic.IsAR = true;
            activity.Statistic.PowerSource = bikeManager.DeviceSet.PowerSource?.SourceDevices.Select(x => x.Address).ToArray();
            activity.Statistic.ResistanceSource = bikeManager.DeviceSet.ResistanceController?.Device.Address;
            activity.Statistic.HeartRateSource = bikeManager.DeviceSet.HeartRateSource?.SourceDevices.Select(x => x.Address).ToArray();
            activity.Statistic.CadenceSource = bikeManager.DeviceSet.CadenceSource?.SourceDevices.Select(x => x.Address).ToArray();
            activity.Statistic.IsSpeedToPower = bikeManager.DeviceSet.IsPowerFromSpeed;
            activity.Statistic.Sensors = new List<ActivityStatisticSensorData>();
            foreach (var device in bikeManager.DeviceSet.SourceDevices)
            {
                var sensor = new ActivityStatisticSensorData();
                sensor.DeviceName = device.Name;
                sensor.IsTrainer = device.DeviceInfo.SupportsResistanceControl;
                sensor.Protocol = device.DeviceInfo.Interface.ToString();
                sensor.Manufacturer = device.DeviceInfo.Manufacturer;
                // -1 is stored when the device reports no battery level.
                sensor.Battery = device.DeviceHwData.Battery ?? -1;
                sensor.FwRevision = device.DeviceHwData.FwRevision;
                sensor.HwRevision = device.DeviceHwData.HwRevision;
                sensor.SwRevision = device.DeviceHwData.SwRevision;
                sensor.Model = device.DeviceHwData.Model;
                sensor.Serial = device.DeviceHwData.Serial;
                sensor.Location = device.DeviceHwData.Location;
                sensor.Id = device.DeviceInfo.Address;
                sensor.Attributes = device.SupportedAttributes.Select(x => (int)x).ToArray();
                activity.Statistic.Sensors.Add(sensor);
            }

            activity.Timeseries = new Dictionary<SydenorAttribute, List<double>>();
            foreach (var item in MainRider.SamplesBuffers)
            {
                // Copied with ToList so the saved timeseries does not share the rider's live
                // buffer.
                List<double> samples = item.Value.Samples.ToList();
                activity.Timeseries.Add(item.Key, samples);
            }

            return activity;
        }

        protected virtual List<int> GetAllRidersIds()
        {
            return new List<int> { MainRider.Id };
        }

        protected int GenerateRiderId()
        {
            return PeldaRia.Utils.IdGenerator.GenerateId(GetAllRidersIds(), MainRiderId);
        }

        /// <summary>
        /// Saves run one at a time. The previous save is awaited first, and its failure is only
        /// logged, so a new snapshot is still written. The snapshot is built on the calling thread
        /// and only Save runs on the thread pool.
        /// </summary>
        private async Task SaveActivity(bool startImport = false)
        {
            try
            {
                await activitySavingTask;
            }
            catch (Exception e)
            {
                log.Error(e, "Activity save error");
            }

            ActivityData activity = CreateActivity();

            activitySavingTask = Task.Run(() =>
            {
                activityManager.Save(activity);
                // Stores the LocalId the activity holds after Save, so later snapshots and import
                // messages can be tied to it.
                activityLocalId = activity.LocalId;
            });

            // This branch is used only for the final save. The import starts only after that save
            // succeeds; if the save fails, the error is logged and no import starts.
            if (startImport)
            {
                try
                {
                    await activitySavingTask;
                }
                catch (Exception e)
                {
                    log.Error(e, "Activity save error");
                    return;
                }
                // Clears any server id and import status left over from earlier, before the new
                // import reports back through Handle.
                activityId = 0;
                ActivityImport = null;
                activityManager.StartImport(activity);
            }
        }

        private int lastActivityBackupTime = 0;
        private int activityLocalId = 0;
        private int activityId = 0;

        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            // Ignores import updates that belong to another activity's local id.
            if (activityLocalId != message.LocalId)
                return;
            this.ActivityImport = message.Import;
            if (message.Import.State == ActivityImportState.Success)
            {
                // On success the server id is kept for later snapshots. The local id is cleared,
                // so any further messages for it are ignored.
                activityId = message.ActivityId;
                activityLocalId = 0;
            }
        }

        protected IEventAggregator messenger;
        protected BikeManager bikeManager;
        private IActivityManager activityManager;

        private Task activitySavingTask = Task.CompletedTask;

        private TrainingState state;

        private double totalTime;
    }
}
