/*
 * Base for a BLE service wrapper. Its constructor asks the hardware interface to discover the
 * service's characteristics; an error or empty result fails the service, otherwise the list goes
 * to the subclass through CharacteristicsDiscovered. Subclasses register attributes, move to Ready
 * through CheckAndSetState, and publish measurements with RecordValue, which keeps the latest
 * sample per attribute and raises SampleChanged. Outgoing commands pass CheckServiceCanSendCommand
 * and are tracked one per characteristic until a response removes them with GetAndRemoveCommand or
 * InvalidateCommands expires them. Resistance writes record their time so unchanged values are
 * still resent after an idle span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.Common.Log.Enum;
using AiUnity.NLog.Core;
using PeldaRia;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Ble.Service
{    
    public abstract class BleService : IDeviceCommandProcessor
    {
        public delegate void ServiceStateChanged(BleService service, ServiceState state);
        
        /// <summary>
        /// Pairs a pending command with its registration time, which InvalidateCommands checks
        /// against CommandTimeout. It also holds the optional params the subclass built for it.
        /// </summary>
        protected class CommandWrapper
        {
            public readonly Command Command;
            public readonly TimeSpan StartTime;
            public readonly BaseParams Params;

            public CommandWrapper(Command command, TimeSpan startTime, BaseParams baseParams = null)
            {
                Command = command;
                StartTime = startTime;
                Params = baseParams;
            }
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static readonly bool debug = false;
        
        private static readonly TimeSpan DefaultCommandTimeout = TimeSpan.FromSeconds(3);
        
        /// <summary>
        /// Used for discovery in the constructor and for resistance writes in
        /// WriteControlResistance.
        /// </summary>
        protected IBleHwInterface hwInterface;
        protected readonly IDeviceEnvironment settings;

        /// <summary>
        /// Null until the first accepted resistance write, so NeedsSendResistance always answers
        /// true before that.
        /// </summary>
        private TimeSpan? lastResistanceSend;
        
        /// <summary>
        /// Stays null until discovery succeeds, so Characteristics returns null before then or
        /// after a failed discovery.
        /// </summary>
        private List<BleCharacteristicInfo> characteristics;
        private ServiceState state;

        /// <summary>
        /// Called on every real state change made through the State setter.
        /// </summary>
        private readonly ServiceStateChanged serviceStateChanged;

        // It must be overridden in subclasses and can't be injected because e.g. TrainingResistanceService uses bitflag value
        // that differs for different device types
        public CommandType SupportedCommands { get; protected set; }

        public BleServiceInfo ServiceInfo { get; }
        public IReadOnlyList<BleCharacteristicInfo> Characteristics => characteristics;

        /// <summary>
        /// The add/remove accessors below route subscriptions into these containers, and Release
        /// removes every handler from both.
        /// </summary>
        private WeakEvent<EventHandler<TrainingSample>> sampleChanged = new WeakEvent<EventHandler<TrainingSample>>();
        protected WeakEvent<TEventHandler<BleService, BaseCharacteristicValue>> characteristicChanged =
            new WeakEvent<TEventHandler<BleService, BaseCharacteristicValue>>();
        
        public event EventHandler<TrainingSample> SampleChanged
        {
            add { sampleChanged += value; }
            remove { sampleChanged -= value; }
        }

        public event TEventHandler<BleService, BaseCharacteristicValue> CharacteristicChanged
        {
            add { characteristicChanged += value; }
            remove { characteristicChanged -= value; }
        }

        /// <summary>
        /// At most one pending command per characteristic. Adding another for the same
        /// characteristic replaces the old wrapper without invoking its action.
        /// </summary>
        private readonly Dictionary<BleCharacteristicInfo, CommandWrapper> commands = new Dictionary<BleCharacteristicInfo, CommandWrapper>();
        /// <summary>
        /// Latest sample per attribute, overwritten by each RecordValue and read by CurrentValue.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();

        /// <summary>
        /// Replaced by a new set on each addition rather than mutated, so an enumeration of
        /// SupportedAttributes taken earlier keeps walking the old set.
        /// </summary>
        private HashSet<SydenorAttribute> supportedAttributes = new HashSet<SydenorAttribute>();

        protected BleService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged)
        {
            ServiceInfo = serviceInfo;
            this.settings = settings;
            this.hwInterface = hwInterface;
            // The callback is checked before discovery starts, so it is in place even if the
            // discovery response calls the State setter.
            this.serviceStateChanged = serviceStateChanged ?? throw new ArgumentException("serviceStateChanged cannot be null");
            // The base constructor runs before the subclass constructor body. A response delivered
            // during this call therefore reaches the subclass's CharacteristicsDiscovered before
            // that body has run.
            hwInterface.DiscoverCharacteristic(
                serviceInfo,
                CheckCharacteristicDiscoveredResponse);
        }

        /// <summary>
        /// Reached only after a successful, non-empty discovery, once Characteristics has been
        /// filled.
        /// </summary>
        protected abstract void CharacteristicsDiscovered(
            BleServiceInfo service,
            BleResponse<List<BleCharacteristicInfo>> response);

        public ServiceState State
        {
            get { return state; }
            protected set
            {
                // Failed is terminal: once reached, every later assignment is ignored. Assigning
                // the current value is also ignored, so the callback fires only on a real change.
                if (state == value || state == ServiceState.Failed)
                    return;

                if (value == ServiceState.Failed)
                {
                    log.Warn($"Service failed\n{ServiceInfo.ToLogString()}");
                }
                else if (debug)
                    log.Debug($"Service ready\n{ServiceInfo.ToLogString()}");

                state = value;
                // State is assigned before the callback, so reading State inside it gives the new
                // value.
                serviceStateChanged(this, state);
            }
        }

        protected virtual TimeSpan CommandTimeout => DefaultCommandTimeout;
        
        public virtual void Release()
        {
            // Pending commands are dropped without invoking their actions, then all subscribers
            // are removed.
            commands.Clear();

            sampleChanged.RemoveAllHandlers();
            characteristicChanged.RemoveAllHandlers();
        }

        /**
         * Service must know its supported commands. It can accept none, all, or just part of the commands.
         */
        public bool SupportsCommands(CommandType flags)
        {
            // HasFlag needs every bit of flags set. With SupportedCommands A|B, A gives true and
            // A|C gives false; zero flags always gives true.
            return SupportedCommands.HasFlag(flags);
        }
        
        public virtual bool SendCommand(Command command)
        {
            // The base accepts nothing; subclasses override this to actually send.
            return false;
        }

        public bool SupportsAttribute(SydenorAttribute attribute)
        {
            return supportedAttributes.Contains(attribute);
        }
        
        public IEnumerable<SydenorAttribute> SupportedAttributes => supportedAttributes;

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // Gives the default value when nothing has been recorded for the attribute yet.
            return values.GetValueOrDefault(attribute);
        }

        /**
         * BleService equals is allowed to compare with any class that inherits from BleService.
         * Some implementations need to compare services with different subclasses to be able to
         * use single service.
         */
        public bool MatchGuid(BleService other)
        {
            // A null other, or one without ServiceInfo, gives false. Only the service GUID is
            // compared, so wrappers of different subclasses can match.
            return other?.ServiceInfo != null && ServiceInfo.MatchGuid(other.ServiceInfo.Id);
        }

        protected void AddSupportedAttribute(SydenorAttribute attribute)
        {
            // Copy-on-write; see the note on the field.
            supportedAttributes = new HashSet<SydenorAttribute>(supportedAttributes)
            {
                attribute
            };
        }
        
        /// <summary>
        /// Used when data reports an attribute that was not registered: it registers it and logs
        /// the mismatch warning.
        /// </summary>
        protected void CheckAndAddSupportedAttribute(SydenorAttribute attribute)
        {
            if (!SupportsAttribute(attribute))
            {
                AddSupportedAttribute(attribute);
                WarnFeatureVsDataMismatch(attribute);
            }
        }

        protected void RecordValue(SydenorAttribute type, double value)
        {
            // An unregistered attribute is still stored and raised; it only produces a warning.
            if (!supportedAttributes.Contains(type))
            {
                log.Once(ServiceInfo, type, $"{nameof(RecordValue)}")
                    ?.Warn($"Attribute {type} not registered to record value.\n{ServiceInfo.ToLogString()}");
            }

            TrainingSample sample = new TrainingSample(type, value, Clock.Now);
            values[type] = sample;
            
            // The sample is stored before handlers run, so CurrentValue inside a handler returns
            // this sample.
            sampleChanged.Call(this, sample);
        }

        protected void AddCommand(BleCharacteristicInfo characteristic, Command command, BaseParams baseParams = null)
        {
            // The start time is stamped here; InvalidateCommands measures expiry from it.
            CommandWrapper wrapper = new CommandWrapper(command, Clock.Now, baseParams);
            if (commands.ContainsKey(characteristic))
            {
                commands[characteristic] = wrapper;
            }
            else
            {
                commands.Add(characteristic, wrapper);
            }
        }

        /// <summary>
        /// Removes the pending command only if its type matches. A different type stays pending,
        /// and null is returned.
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic, CommandType commandType)
        {
            if (characteristic == null)
                return null;
            
            if (!ContainsCommand(characteristic, commandType))
                return null;
                
            return RemoveCommandInternal(characteristic);
        }

        /// <summary>
        /// Removes whatever command is pending on the characteristic, regardless of type.
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic)
        {
            if (characteristic == null)
                return null;
            
            if (!ContainsCommand(characteristic))
                return null;
                
            return RemoveCommandInternal(characteristic);
        }

        /// <summary>
        /// Returns the characteristic to send on, or null if any check fails; callers must treat
        /// null as not sent. It does not register the command, which ProcessBasicCommand or
        /// AddCommand does.
        /// </summary>
        protected BleCharacteristicInfo CheckServiceCanSendCommand(Command command)
        {
            CommandType type = command.Type;
            // Expiry runs first, so stale commands cannot block this one and their actions receive
            // Expired before the checks.
            InvalidateCommands();
            
            if (State != ServiceState.Ready)
            {
                log.Warn($"Trying to send command {type}, service not ready.\n" +
                         $"{ServiceInfo.ToLogString()}\nState: {State}");
                return null;
            }
            
            if (!SupportsCommands(type))
            {
                log.Warn($"Trying to send command {type}, command not supported.\n" +
                         $"{ServiceInfo.ToLogString()}\nSupported commands: {SupportedCommands.ToLogString()}");
                return null;
            }
            
            // Only one command of a given type may be pending across all characteristics.
            if (ContainsCommand(type))
            {
                if (debug)
                    log.Debug($"Trying to send command {type}, command of this type is being sent right now\n" +
                              $"{ServiceInfo.ToLogString()}");
                return null;
            }
            
            BleCharacteristicInfo commandCharacteristic = GetCharacteristicForCommandType(type);
            if (commandCharacteristic == null)
            {
                log.Warn($"Trying to send command {type}, but there's not matching characteristic. " +
                         $"This should not happen\n{ServiceInfo.ToLogString()}");
                return null;
            }
            
            // A characteristic carries one pending command at a time, even of a different type.
            if (ContainsCommand(commandCharacteristic))
            {
                if (debug)
                    log.Debug($"Trying to send command {type}, other command on this characteristic is being sent right now\n" +
                              $"{commandCharacteristic.ToLogString()}");
                return null;
            }

            return commandCharacteristic;
        }
        
        protected abstract BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type);

        protected bool ContainsCommand(CommandType commandType)
        {
            return commands.Values.Any(c => c.Command.Type == commandType);
        }

        protected bool ContainsCommand(BleCharacteristicInfo characteristic, CommandType commandType)
        {
            return commands.TryGetValue(characteristic, out CommandWrapper wrapper) && wrapper.Command.Type == commandType;
        }
        
        protected bool ContainsCommand(BleCharacteristicInfo characteristic)
        {
            return commands.ContainsKey(characteristic);
        }

        private void CheckCharacteristicDiscoveredResponse(
            BleServiceInfo service,
            BleResponse<List<BleCharacteristicInfo>> response)
        {
            // On failure the state becomes Failed, Characteristics stays null and the subclass
            // hook is skipped.
            if (!response.IsSuccess)
            {
                log.Once(service, response.Error)?.Warn($"Characteristics discovery failed: {response.Error}" +
                                        $"\n{service.ToLogString()}");
                State = ServiceState.Failed;
                return;
            }

            // A successful but null or empty list is treated as failure too.
            if (response.Data.IsNullOrEmpty())
            {
                log.Once(service)?.Warn("Characteristics discovery failed: Null or empty data\n" +
                                        $"{service.ToLogString()}");
                State = ServiceState.Failed;
                return;
            }

            characteristics = response.Data;

            if (debug)
                log.Debug("Characteristics discovered:\n" + $"{service.ToLogString()}\n" +  
                          string.Join("\n", response.Data.Select(info => info.ToLogString())));

            CharacteristicsDiscovered(service, response);
        }
        
        /// <summary>
        /// A transport failure maps the error to a response code. An ArgumentException from
        /// valueCreator becomes UnexpectedResult, while other exceptions propagate. Otherwise the
        /// value's own code is returned, and value is set even when that code reports failure.
        /// </summary>
        protected static CommandResponseCode CheckCharacteristicResponse<TResponseValue>(
            BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response,
            Func<BleCharacteristicInfo, BleResponse<byte[]>, TResponseValue> valueCreator,
            out TResponseValue value) where TResponseValue : BaseCharacteristicValue
        {
            // The out parameter needs assigning on every path, including the early returns.
            value = default;
            
            if (debug)
                log.Debug($"{characteristic.ToLogString()} raw response: {response.Data?.ToHexString()}");

            if (!response.IsSuccess)
            {
                log.Warn($"{characteristic.ToLogString()} read failed:\n{response.Error}");
                return response.Error.ToDeviceCommandResponseType();
            }

            try
            {
                value = valueCreator(characteristic, response);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex, $"{characteristic.ToLogString()} read failed: {CommandResponseCode.UnexpectedResult}, {response.Data.ToHexString()}");
                return CommandResponseCode.UnexpectedResult;
            }

            CommandResponseCode commandResponseCode = value.ToDeviceCommandResponseCode();
            if (commandResponseCode != CommandResponseCode.Success)
            {
                log.Warn($"{characteristic.ToLogString()}" +
                         $" response code indicate failure:\n" +
                         $" code: {commandResponseCode}\n" +
                         $" data: {response.Data.ToHexString()} ");
            }

            return commandResponseCode;
        }
        
        /// <summary>
        /// Only reports and logs the outcome; no command or state is touched.
        /// </summary>
        protected static bool CheckCharacteristicSubscribedResponse(BleCharacteristicInfo characteristic,
            BleResponse response)
        {
            if (response.IsSuccess)
            {
                if (debug)
                    log.Debug($"{characteristic.ToLogString()} subscribed");
            }
            else
            {
                log.Warn($"{characteristic.ToLogString()} subscription failed:\n{response.Error}");
            }

            return response.IsSuccess;
        }
        
        /// <summary>
        /// On failure with the flag set, the pending command on that characteristic (any type) is
        /// removed and its action gets the mapped error. With the default false it stays pending
        /// until a response removes it or it expires.
        /// </summary>
        protected bool CheckCharacteristicWroteResponse(
            BleCharacteristicInfo characteristic,
            BleResponse<BleCharacteristicWriteType> response,
            bool invokeCommandActionOnFailure = false)
        {
            if (response.IsSuccess)
            {
                if (debug) 
                    log.Debug($"Characteristic written\n" + $"{characteristic.ToLogString()}");
            }
            else
            {
                log.Warn($"Characteristic write failed:\n{characteristic.ToLogString()}\n{response.Error}");
                if(invokeCommandActionOnFailure)
                    InvokeError(GetAndRemoveCommand(characteristic), response.Error.ToDeviceCommandResponseType());
            }

            return response.IsSuccess;
        }
        
        /// <summary>
        /// Tolerates null because GetAndRemoveCommand returns null when nothing matches.
        /// </summary>
        protected static void InvokeError(CommandWrapper command, CommandResponseCode responseCode)
        {
            if(command != null)
            {
                command.Command.InvokeAction(responseCode, null);
            }
        }
        
        /// <summary>
        /// For commands that don't need command parameter
        /// </summary>
        protected bool ProcessBasicCommand(Command command, BleCharacteristicInfo characteristic,
            Func<BleCharacteristicInfo, bool> sendFunction)
        {
            // Registered before sending, so a response arriving during sendFunction finds it. If
            // sendFunction returns false, the command stays registered until removed or expired.
            AddCommand(characteristic, command);
            return sendFunction(characteristic);
        }
        
        /// <summary>
        /// For commands that don't need command parameter
        /// </summary>
        protected bool ProcessBasicCommand<TBaseParam>(Command command, BleCharacteristicInfo characteristic,
            Func<TBaseParam> createParamFunction,
            Func<Command, BleCharacteristicInfo, TBaseParam, bool> sendFunction) where TBaseParam : BaseParams
        {
            // The params are built once, so the same instance is stored with the command and
            // passed to the send function.
            TBaseParam baseParams = createParamFunction();
            AddCommand(characteristic, command, baseParams);
            return sendFunction(command, characteristic, baseParams);
        }
        
        /// <summary>
        /// For commands with command parameter.
        /// It casts command parameter to expected param type.
        /// Adds command with correct BaseParams.
        /// If command params exists, process command using specified param parsing.
        /// createParamFromCommandParam is used to create necessary BaseParams from command parameters.
        /// </summary>
        /// <returns>true if parameter is present and parsable</returns>
        protected bool ProcessBasicCommand<TCommandParam, TBaseParam>(Command command, BleCharacteristicInfo characteristic,
            Func<TCommandParam, TBaseParam> createParamFunction,
            Func<Command, BleCharacteristicInfo, TBaseParam, bool> sendFunction) where TBaseParam : BaseParams
        {
            // If the parameter is missing or of another type, nothing is registered, a warning is
            // logged and false is returned.
            if (command.GetTypedParam(out TCommandParam commandParam))
            {
                TBaseParam baseParams = createParamFunction(commandParam);
                AddCommand(characteristic, command, baseParams);
                return sendFunction(command, characteristic, baseParams);
            }

            WarnCommandParamMismatch(command, typeof(TCommandParam));
            return false;
        }
        
        protected virtual bool CheckState()
        {
            // With this default, CheckAndSetState never reaches Ready unless a subclass overrides
            // it.
            return false;
        }
        
        protected void CheckAndSetState()
        {
            // Even when this passes, the State setter ignores the change once the service has
            // Failed.
            if(CheckState() && State != ServiceState.Ready)
                State = ServiceState.Ready;
        }
        
        /// <summary>
        /// With the default 10 s span and the last send at 100 s, an equal value at 105 s gives
        /// false and at 111 s gives true. A null actual or no prior send always gives true, and a
        /// changed value gives true at once.
        /// </summary>
        protected bool NeedsSendResistance<T>(T actual, T newValue) where T : class
        {
            if (actual == null || lastResistanceSend == null)
                return true;
            
            // if there's no promise t resistance changed, idle is prevented by sending resistance anyway
            return Clock.Now - lastResistanceSend.Value> PreventIdleTimeSpan || !Equals(actual, newValue);
        }
        
        protected bool WriteControlResistance(BleCharacteristicInfo characteristic, byte[] packetData,
            CharacteristicWroteCallback callback)
        {
            // Resistance is always written with response.
            bool ok = hwInterface.WriteCharacteristic(characteristic, packetData, 
                BleCharacteristicWriteType.WriteWithResponse, callback);
            
            // The timestamp follows the write being accepted (ok true), not the later write
            // response.
            if (ok)
                lastResistanceSend = Clock.Now;
            
            return ok;
        }
        
        // Resistance will be resent if not changed to prevent idle
        protected virtual TimeSpan PreventIdleTimeSpan => TimeSpan.FromSeconds(10);

        private void WarnCommandParamMismatch(Command command, Type expectedParamType)
        {
            log.Once(ServiceInfo, command, expectedParamType, "mismatch")?.Warn(
                $"Command {command.Type} parameter type mismatch, " +
                         $"expected {expectedParamType} got {command.Parameters?.GetType()}\n" +
                         $"{ServiceInfo.ToLogString()}");
        }

        private void WarnFeatureVsDataMismatch(SydenorAttribute attribute)
        {
            log.Once(ServiceInfo, attribute, "mismatch")?.Warn(
                $"Attribute {attribute} mismatch between Feature and Measurement.\n{ServiceInfo.ToLogString()}");
        }

        /// <summary>
        /// The key must be present, since the Dictionary indexer throws otherwise; both callers
        /// check ContainsCommand first.
        /// </summary>
        private CommandWrapper RemoveCommandInternal(BleCharacteristicInfo characteristic)
        {
            CommandWrapper command = commands[characteristic];
            commands.Remove(characteristic);
            return command;
        }

        /// <summary>
        /// With a 3 s timeout, a command started at 10.0 s has expired at 13.5 s (3.5 &gt; 3). At
        /// exactly 13.0 s it has not, since the comparison is strict.
        /// </summary>
        private void InvalidateCommands()
        {
            TimeSpan now = Clock.Now;
            
            // ToList snapshots the matches, because removing from the dictionary while enumerating
            // it would throw.
            var expired = commands.Where(item => now - item.Value.StartTime > CommandTimeout).ToList();
            foreach (var keyValue in expired)
            {
                if(debug)
                    log.Debug($"Command {keyValue.Value.Command.Type} started on characteristic {keyValue.Key} has expired.");
                commands.Remove(keyValue.Key);
            }

            // Actions run only after all removals, so a callback that sends a new command finds
            // the expired slots free.
            foreach (var keyValue in expired)
                InvokeError(keyValue.Value, CommandResponseCode.Expired);
        }
    }
}
