/*
 * Bridges a native macOS Bluetooth LE plugin to Unity. Requests go out through P/Invoke calls that
 * take a peripheral address and service or characteristic ids. Results come back as string
 * messages: a static callback forwards them through Unity SendMessage to OnBluetoothMessage on the
 * single component kept in a static field. Each request method stores its callback under the
 * peripheral, service or characteristic it targets before calling native code, and the matching
 * Process... handler removes and invokes it when the reply arrives. Longer-lived listeners for
 * updates and disconnects live in per-key event dictionaries, and discovered peripherals are
 * cached by address. GetInterface must run first to create the component and initialize the
 * plugin, and Dispose clears every listener and releases the plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.Backend.Device.Ble.HwInterface.Osx
{
    /// <summary>
    /// Runs as a component on a persistent GameObject so that Unity SendMessage can reach
    /// OnBluetoothMessage by name. GetInterface creates the instance and keeps it in the static
    /// unityOsxBridge field.
    /// </summary>
    public class BleOsxHwInterface : MonoBehaviour, IBleHwInterface
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// One-shot request callbacks, keyed by the peripheral, service or characteristic info they
        /// target. The Process... handlers remove them with RemoveAndInvoke when the native reply
        /// arrives. DisconnectPeripheral, ReleasePeripheral and the disconnect handler clear them
        /// per peripheral.
        /// </summary>
        private readonly BleCallbackCollection callbacks = new BleCallbackCollection();

        /// <summary>
        /// Persistent listeners for characteristic value updates. Unlike one-shot read callbacks,
        /// they stay registered across notifications until UnregisterCharacteristicUpdatedAction
        /// removes the entry or Dispose clears them all.
        /// </summary>
        private readonly Dictionary<BleCharacteristicInfo, WeakEvent<CharacteristicUpdatedCallback>>
            characteristicUpdatedAction =
                new Dictionary<BleCharacteristicInfo, WeakEvent<CharacteristicUpdatedCallback>>();

        /// <summary>
        /// Persistent disconnect listeners per peripheral. On every PeripheralDisconnected message
        /// for that peripheral they are called before the one-shot DisconnectPeripheral callbacks.
        /// </summary>
        private readonly
            Dictionary<BlePeripheralInfo, WeakEvent<PeripheralDisconnectedCallback>> peripheralDisconnectedAction =
                new Dictionary<BlePeripheralInfo, WeakEvent<PeripheralDisconnectedCallback>>();

        /// <summary>
        /// Parsed peripheral infos keyed by address, so that repeated messages about one device
        /// resolve to the same object. AddOrUpdatePeripheral is the only writer.
        /// </summary>
        private readonly Dictionary<string, BleOsxPeripheralInfo> pCache = new Dictionary<string, BleOsxPeripheralInfo>();

        private static BleOsxHwInterface unityOsxBridge;
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays referenced and is not
        /// garbage-collected while the plugin holds its function pointer.
        /// </summary>
        private static UnitySendMessageCallbackDelegate unitySendMessageCallback;
        /// <summary>
        /// Set by ReleaseInterface and invoked when the plugin reports HwInterfaceDeInitialized.
        /// </summary>
        private Action deInitializedAction;
        private BleState nativeState;
        /// <summary>
        /// The single scan listener. Each ScanForPeripheralsWithServices call replaces it, and
        /// StopScan and Dispose clear it.
        /// </summary>
        private PeripheralDiscoveredCallback peripheralDiscoveredAction;
        
        public event TEventHandler<IBleHwInterface, BleState> BluetoothStateChanged
        {
            add { bluetoothStateChanged += value; }
            remove { bluetoothStateChanged -= value; }
        }

        public event TEventHandler<IBleHwInterface, BleHwInterfaceError> HwInterfaceError
        {
            add { hwInterfaceError += value; }
            remove { hwInterfaceError -= value; }
        }

        public BleState BleState
        {
            get { return nativeState; }
            // Raises BluetoothStateChanged only on an actual change, so repeated identical state
            // messages from the plugin produce no events.
            private set
            {
                if (nativeState != value)
                {
                    nativeState = value;
                    bluetoothStateChanged?.Call(this, nativeState);
                }
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Debug logging needs both the logger's debug level and the app setting for the BLE
        /// adapter.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleAdapter;
        private static bool Info => log.IsInfoEnabled;

        /// <summary>
        /// Name of the native plugin library that every DllImport below binds to.
        /// </summary>
        private const string DllImportName = "OSXBLEPlugin";

        [DllImport(DllImportName)]
        private static extern void ConnectUnitySendMessageCallback(
            [MarshalAs(UnmanagedType.FunctionPtr)] UnitySendMessageCallbackDelegate callbackMethod);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEConnectToPeripheral(string identifier);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEDisconnectAll();

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEDisconnectPeripheral(string identifier);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEDiscoverCharacteristics(string identifier, string serviceId);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEDiscoverServices(string identifier);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEInitialize();

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEReadCharacteristic(string identifier, string serviceId,
            string characteristicId);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLERelease();

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEReleasePeripheral(string identifier);

        /// <summary>
        /// Returns a pointer to a peripheral description string, which GetPeripheral reads with
        /// Marshal.PtrToStringAuto.
        /// </summary>
        [DllImport(DllImportName)]
        private static extern IntPtr OSXBluetoothLERetrievePeripheral(string identifier);

        /// <summary>
        /// serviceUuidsString is the '|'-joined id list built by ScanForPeripheralsWithServices, or
        /// null when no services are given.
        /// </summary>
        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEScanForPeripheralsWithServices(string serviceUuidsString,
            bool allowDuplicates);

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEStopScan();

        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLESubscribeCharacteristic(string identifier, string serviceId,
            string characteristicId);

        /// <summary>
        /// length is always data.Length here, and withResponse is derived from the write type in
        /// WriteCharacteristic.
        /// </summary>
        [DllImport(DllImportName)]
        private static extern void OSXBluetoothLEWriteCharacteristic(string identifier, string serviceId,
            string characteristicId, byte[] data, int length, bool withResponse);

        /// <summary>
        /// Creates the bridge lazily: it finds or creates the "BluetoothLEReceiver" GameObject,
        /// adds this component, keeps the object across scene loads, registers the message callback
        /// and initializes the plugin. Later calls return the existing instance. Because the check
        /// uses Unity's overloaded bool conversion, a destroyed component counts as missing and a
        /// new one is built.
        /// </summary>
        public static BleOsxHwInterface GetInterface()
        {
            if (!unityOsxBridge)
            {
                var bleGameObject = GameObject.Find("BluetoothLEReceiver");
                if (bleGameObject == null)
                {
                    bleGameObject = new GameObject("BluetoothLEReceiver");
                }
                
                if (bleGameObject != null)
                {
                    unityOsxBridge = bleGameObject.AddComponent<BleOsxHwInterface>();
                }

                DontDestroyOnLoad(bleGameObject);
                
                // Entry point for native-to-managed calls. The object-name pointer is ignored; the
                // command string becomes the method name SendMessage invokes on the bridge's
                // GameObject, and the payload becomes its string argument. Messages are dropped
                // while no bridge exists or its GameObject is inactive.
                UnitySendMessageCallbackDelegate callback = (o, c, d) =>
                {
                    var command = Marshal.PtrToStringAuto(c);
                    var payload = Marshal.PtrToStringAuto(d);
                    if (unityOsxBridge != null && unityOsxBridge.gameObject.activeInHierarchy)
                    {
                        unityOsxBridge.gameObject.SendMessage(command, payload);
                    }
                };
                unitySendMessageCallback = callback;
                ConnectUnitySendMessageCallback(callback);
                // Initialization follows the callback registration, so any message the plugin
                // sends in response can already be forwarded.
                OSXBluetoothLEInitialize();
            }

            return unityOsxBridge;
        }

        /// <summary>
        /// Maps the plugin's state names to BleState. Any unrecognized text becomes Unknown.
        /// </summary>
        private static BleState AdapterStateFromString(string messagePayload)
        {
            switch (messagePayload)
            {
                case "BLEStateNotSupported":
                    return BleState.Unavailable;
                case "BLEStateResetting":
                    return BleState.Reseting;
                case "BLEStateUnauthorized":
                    return BleState.Unauthorize;
                case "BLEStatePowerOff":
                    return BleState.Off;
                case "BLEStatePowerOn":
                    return BleState.On;
                default:
                    return BleState.Unknown;
            }
        }

        /// <summary>
        /// Destroys the receiver GameObject if present and forgets the static instance, so the next
        /// GetInterface call builds and initializes a fresh bridge.
        /// </summary>
        private static void CleanUpResources()
        {
            var bleGameObject = GameObject.Find("BluetoothLEReceiver");
            if (bleGameObject != null)
            {
                Destroy(bleGameObject);
            }

            unityOsxBridge = null;
        }

        /// <summary>
        /// Reply messages carry the target in Content[0] and a status string in Content[1]. Only an
        /// exact "BleMessageStatusSuccess" counts as success; any other text is failure. Callers
        /// check Content.Count &gt; 1 before calling.
        /// </summary>
        private static BleResponse CreateBleResponse(BleBaseMessage message)
        {
            var success = message.Content[1];
            var response = new BleResponse
            {
                IsSuccess = success == "BleMessageStatusSuccess"
            };
            ReadBleResponseErrorIfAny(response, message);
            return response;
        }

        /// <summary>
        /// Same as the non-generic version; Data stays at its default for the caller to fill from
        /// Content[2] onward.
        /// </summary>
        private static BleResponse<T> CreateBleResponse<T>(BleBaseMessage message)
        {
            var success = message.Content[1];
            var response = new BleResponse<T>
            {
                IsSuccess = success == "BleMessageStatusSuccess"
            };
            ReadBleResponseErrorIfAny(response, message);
            return response;
        }

        /// <summary>
        /// On failure an optional third item holds the error text. Without it, Error stays unset.
        /// </summary>
        private static void ReadBleResponseErrorIfAny(BleResponse bleResponse, BleBaseMessage message)
        {
            if (!bleResponse.IsSuccess && message.Content.Count > 2)
            {
                bleResponse.Error = BleHwInterfaceError.ParseFromString(message.Content[2]);
            }
        }

        /// <summary>
        /// Stores the action to run once the plugin confirms deinitialization, then asks the plugin
        /// to release. The action is stored only while a bridge instance exists.
        /// </summary>
        private static void ReleaseInterface(Action action)
        {
            if (unityOsxBridge != null)
            {
                unityOsxBridge.deInitializedAction = action;
            }

            OSXBluetoothLERelease();
        }

        /// <summary>
        /// Guard at the start of each public request and registration method, so calls after
        /// Dispose throw instead of reaching the plugin.
        /// </summary>
        private void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(BleOsxHwInterface));
            }
        }
        
        /// <summary>
        /// Drops the pending one-shot callbacks keyed by this peripheral. Used when it disconnects.
        /// </summary>
        private void CleanUpPeripheral(BlePeripheralInfo peripheral)
        {
            callbacks.Clear(peripheral);
        }

        /// <summary>
        /// Runs when Unity destroys the component, for example when its GameObject is destroyed,
        /// and disposes the interface so listeners are cleared and the plugin is released.
        /// </summary>
        private void OnDestroy()
        {
            if (Info)
            {
                log.Info("Quitting ble native stack unity binder object");
            }

            Dispose();
        }

        /// <summary>
        /// Serves both read replies and notifications. Content[0] is the characteristic, [1] the
        /// status and [2] the value in Base64. A pending read callback fires once and is removed.
        /// Then every persistent update listener for the characteristic receives the same response.
        /// </summary>
        private void ProcessCharacteristicUpdatedMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var characteristic = BleOsxCharacteristicInfo.ParseFromString(message.Content[0]);
                var bleResponse = CreateBleResponse<byte[]>(message);
                if (bleResponse.IsSuccess && message.Content.Count > 2)
                {
                    // Data stays null on failure or when no value item is present.
                    bleResponse.Data = Convert.FromBase64String(message.Content[2]);
                }

                callbacks.RemoveAndInvoke<CharacteristicReadCallback>
                (characteristic, a => a(characteristic, bleResponse));

                if (characteristicUpdatedAction.ContainsKey(characteristic))
                {
                    characteristicUpdatedAction[characteristic].Call(characteristic, bleResponse);
                }
            }
        }

        /// <summary>
        /// On success Content[2] holds the write type actually used. On failure Content[2] is the
        /// error text read by ReadBleResponseErrorIfAny, so the requested write type sits in
        /// Content[3]. A missing or unparsable number leaves Data at its default.
        /// </summary>
        private void ProcessCharacteristicWroteMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var characteristic = BleOsxCharacteristicInfo.ParseFromString(message.Content[0]);
                var bleResponse = CreateBleResponse<BleCharacteristicWriteType>(message);
                if (bleResponse.IsSuccess)
                {
                    if (message.Content.Count > 2 && int.TryParse(message.Content[2], out var writtenType))
                    {
                        bleResponse.Data = (BleCharacteristicWriteType) writtenType;
                    }
                }
                else
                {
                    if (message.Content.Count > 3 && int.TryParse(message.Content[3], out var requestedType))
                    {
                        bleResponse.Data = (BleCharacteristicWriteType) requestedType;
                    }
                }

                callbacks.RemoveAndInvoke<CharacteristicWroteCallback>
                (characteristic, a => a(characteristic, bleResponse));
            }
        }

        /// <summary>
        /// Layout is the service in Content[0], the status, then one item per characteristic. Items
        /// whose parse throws an ArgumentException, or that belong to another service, are logged
        /// and skipped, and the callback gets the rest. A success with no items leaves Data null
        /// rather than an empty list.
        /// </summary>
        private void ProcessDiscoveredCharacteristicsMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var service = BleOsxServiceInfo.ParseFromString(message.Content[0]);
                var bleResponse = CreateBleResponse<List<BleCharacteristicInfo>>(message);

                if (bleResponse.IsSuccess && message.Content.Count > 2)
                {
                    var characteristics = new List<BleCharacteristicInfo>();
                    foreach (var ch in message.Content.Skip(2))
                    {
                        try
                        {
                            var characteristic = BleOsxCharacteristicInfo.ParseFromString(ch);
                            if (characteristic.Service.Equals(service))
                            {
                                characteristics.Add(characteristic);
                            }
                            else
                            {
                                throw new ArgumentException(
                                    $"Inconsistent data for service ${service} - invalid characteristic info [{characteristic}]");
                            }
                        }
                        catch (ArgumentException e)
                        {
                            log.Error(e, e.Message);
                        }
                    }

                    bleResponse.Data = characteristics;
                }

                callbacks.RemoveAndInvoke<CharacteristicsDiscoveredCallback>
                (service, a => a(service, bleResponse));
            }
        }

        /// <summary>
        /// Same layout as the characteristics reply, but with the peripheral in Content[0], which
        /// is routed through the cache. The callback therefore receives the cached instance, and
        /// any name in the message updates it.
        /// </summary>
        private void ProcessDiscoveredServicesMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var peripheral = AddOrUpdatePeripheral(
                    BleOsxPeripheralInfo.ParseFromString(message.Content[0]));
                var bleResponse = CreateBleResponse<List<BleServiceInfo>>(message);
                if (bleResponse.IsSuccess && message.Content.Count > 2)
                {
                    var services = new List<BleServiceInfo>();
                    foreach (var s in message.Content.Skip(2))
                    {
                        try
                        {
                            var service = BleOsxServiceInfo.ParseFromString(s);
                            if (service.Peripheral.Equals(peripheral))
                            {
                                services.Add(service);
                            }
                            else
                            {
                                throw new ArgumentException(
                                    $"Inconsistent data for peripheral ${peripheral} - invalid service info [{service}]"
                                );
                            }
                        }
                        catch (ArgumentException e)
                        {
                            log.Error(e, e.Message);
                        }
                    }

                    bleResponse.Data = services;
                }

                callbacks.RemoveAndInvoke<ServicesDiscoveredCallback>
                (peripheral, a => { a(peripheral, bleResponse); });
            }
        }

        /// <summary>
        /// A subscribe reply carries only a status and an optional error, so the response has no
        /// data.
        /// </summary>
        private void ProcessNotificationEnabledMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var characteristic = BleOsxCharacteristicInfo.ParseFromString(message.Content[0]);
                var bleResponse = CreateBleResponse(message);
                callbacks.RemoveAndInvoke<CharacteristicNotificationEnabledCallback>
                (characteristic, a => a(characteristic, bleResponse));
            }
        }

        /// <summary>
        /// The peripheral in Content[0] goes through the cache, so a name reported here updates the
        /// cached info before the connect callback runs.
        /// </summary>
        private void ProcessPeripheralConnectedMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var peripheral = AddOrUpdatePeripheral(
                    BleOsxPeripheralInfo.ParseFromString(message.Content[0])
                );
                var bleResponse = CreateBleResponse(message);

                if (Info)
                {
                    log.Info($"Device connected {peripheral} - {bleResponse}");
                }

                callbacks.RemoveAndInvoke<PeripheralConnectedCallback>
                (peripheral, (a) => { a(peripheral, bleResponse); });
            }
        }

        /// <summary>
        /// Order matters. Pending disconnect callbacks are looked up before CleanUpPeripheral
        /// clears the peripheral's pending callbacks. Persistent listeners are then notified,
        /// followed by the looked-up one-shot callbacks. Other pending requests keyed by the
        /// peripheral, such as a connect, are dropped without being called.
        /// </summary>
        private void ProcessPeripheralDisconnectedMessage(BleBaseMessage message)
        {
            if (message.Content.Count > 1)
            {
                var peripheral = AddOrUpdatePeripheral(
                    BleOsxPeripheralInfo.ParseFromString(message.Content[0])
                );
                var bleResponse = CreateBleResponse(message);
                var disconnectCallbacks = callbacks.GetCallbacks<PeripheralDisconnectedCallback>(peripheral);
                if (Info)
                {
                    log.Info($"Device disconnected {peripheral} - {bleResponse}");
                }

                CleanUpPeripheral(peripheral);
                peripheralDisconnectedAction.GetValueOrDefault(peripheral)
                    ?.Call(peripheral, bleResponse);

                if (disconnectCallbacks != null)
                {
                    foreach (var c in disconnectCallbacks)
                    {
                        c.Invoke(peripheral, bleResponse);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the first info object seen for each address. Later infos only update its name, and
        /// only when they carry a non-empty one. The cached object is returned, not the argument.
        /// For example, a discovery of "A|Sensor" followed by a connect message with just "A"
        /// leaves the cached name "Sensor".
        /// </summary>
        private BlePeripheralInfo AddOrUpdatePeripheral(BleOsxPeripheralInfo info)
        {
            if (!pCache.ContainsKey(info.Address))
            {
                pCache[info.Address] = info;
            }
            else if (!string.IsNullOrEmpty((info.Name)))
            {
                pCache[info.Address].SetName(info.Name);
            }

            return pCache[info.Address];
        }

        /// <summary>
        /// A connect already pending for this peripheral is only logged in debug mode. The new
        /// callback is still added and the request is still sent.
        /// </summary>
        public void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<PeripheralConnectedCallback>(peripheral) && Debug)
            {
                log.Debug($"There is already running connect request for peripheral - [{peripheral}]");
            }

            if (Info)
            {
                log.Info($"Connecting to device {peripheral}");
            }

            callbacks.Add(peripheral, callback);
            OSXBluetoothLEConnectToPeripheral(peripheral.Address);
        }

        /// <summary>
        /// Unlike the other requests, this first clears every pending callback for the peripheral,
        /// so the disconnect callback is the only one left to fire when the plugin reports the
        /// disconnection.
        /// </summary>
        public void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<PeripheralDisconnectedCallback>(peripheral) && Debug)
            {
                log.Debug(
                    $"There is already running disconnect request for peripheral - [{peripheral}]");
            }

            callbacks.Clear(peripheral);
            callbacks.Add(peripheral, callback);
            OSXBluetoothLEDisconnectPeripheral(peripheral.Address);
        }

        /// <summary>
        /// Keyed by service so that the reply, which names the service in Content[0], finds the
        /// callback. The plugin is addressed by peripheral address plus the service id in OsxString
        /// form.
        /// </summary>
        public void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<CharacteristicsDiscoveredCallback>(service) && Debug)
            {
                log.Debug(
                    $"There is already running discover characteristics request for service - [{service}]");
            }

            callbacks.Add(service, callback);
            OSXBluetoothLEDiscoverCharacteristics(service.Peripheral.Address, service.Id.OsxString());
        }

        /// <summary>
        /// Keyed by peripheral; the reply is handled by ProcessDiscoveredServicesMessage.
        /// </summary>
        public void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<ServicesDiscoveredCallback>(peripheral) && Debug)
            {
                log.Debug(
                    $"There is already running discover services request for peripheral - [{peripheral}]");
            }

            callbacks.Add(peripheral, callback);
            OSXBluetoothLEDiscoverServices(peripheral.Address);
        }

        /// <summary>
        /// Safe to call repeatedly. The state is set to Unknown before handlers are removed, so
        /// subscribers see a final change to Unknown if the state was anything else. All listeners
        /// and pending callbacks are then dropped, the receiver GameObject is destroyed, and
        /// release is requested with no completion action. IsDisposed is set last.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            BleState = BleState.Unknown;
            bluetoothStateChanged?.RemoveAllHandlers();
            hwInterfaceError?.RemoveAllHandlers();
            deInitializedAction = null;
            peripheralDiscoveredAction = null;
            peripheralDisconnectedAction?.Clear();
            characteristicUpdatedAction?.Clear();
            callbacks?.ClearAll();
            CleanUpResources();
            ReleaseInterface(null);
            IsDisposed = true;
        }

        /// <summary>
        /// Asks the plugin synchronously for a peripheral by address. A null or empty result string
        /// yields null, and a malformed one throws from parsing. The result does not enter the
        /// peripheral cache.
        /// </summary>
        public BlePeripheralInfo GetPeripheral(string address)
        {
            CheckDisposed();
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            var peripheralString = Marshal.PtrToStringAuto(OSXBluetoothLERetrievePeripheral(address));
            return !string.IsNullOrEmpty(peripheralString)
                ? BleOsxPeripheralInfo.ParseFromString(peripheralString)
                : default;
        }

        /// <summary>
        /// Called by Unity SendMessage with the payload string. BleBaseMessage.ParseStringMessage
        /// yields a type and Content items, and each type dispatches to the handlers above. A null
        /// string is ignored; an unknown type throws ArgumentOutOfRangeException.
        /// </summary>
        public void OnBluetoothMessage(string messageString)
        {
            if (messageString != null)
            {
                var message = BleBaseMessage.ParseStringMessage(messageString);
                switch (message.Type)
                {
                    case BleMessageType.Log:
                        if (Debug && message.Content.Count > 0)
                        {
                            log.Debug(message.Content.First());
                        }

                        break;
                    case BleMessageType.ManagerStateUpdated:
                        // Only the first item is read; the BleState setter raises the change
                        // event.
                        BleState = AdapterStateFromString(message.Content.First());
                        break;
                    // Discovery layout: [0] the peripheral, [1] the RSSI, [2] a connectable flag,
                    // then any number of "Key-Value" advertisement items. A missing or unparsable
                    // RSSI stays 0, and connectable is true only when the flag parses to exactly
                    // 1.
                    case BleMessageType.PeripheralDiscovered:
                        if (message.Content.Count > 0)
                        {
                            var rssi = 0;
                            var connectable = false;
                            var peripheralInfo = AddOrUpdatePeripheral(
                                BleOsxPeripheralInfo.ParseFromString(message.Content[0])
                            );

                            if (message.Content.Count > 1)
                            {
                                int.TryParse(message.Content[1], out rssi);
                            }

                            if (message.Content.Count > 2)
                            {
                                int.TryParse(message.Content[2], out var isConnectable);
                                connectable = isConnectable == 1;
                            }

                            List<Guid> advertisedServices = null;
                            byte[] manufacturerData = null;
                            if (message.Content.Count > 3)
                            {
                                foreach (var s in message.Content.Skip(3))
                                {
                                    // Splits at the first '-' only, so hyphens inside the value
                                    // stay intact. For example, "AdvServiceUUIDs-<uuid1>|<uuid2>"
                                    // gives the key "AdvServiceUUIDs" and the value
                                    // "<uuid1>|<uuid2>". Items with no value part are skipped.
                                    var rMsg = s.Split(new[] {'-'}, 2, StringSplitOptions.RemoveEmptyEntries);
                                    if (rMsg.Length > 1)
                                    {
                                        var item1 = rMsg[0];
                                        switch (item1)
                                        {
                                            case "AdvServiceUUIDs":
                                                // Each UUID must be in hyphenated "D" format; others
                                                // are skipped silently. A repeated key replaces the
                                                // earlier list.
                                                advertisedServices = new List<Guid>();
                                                var services = rMsg[1].Split('|');
                                                for (var i = 0; i < services.Length; i++)
                                                {
                                                    if (Guid.TryParseExact(services[i], "D", out var guid))
                                                    {
                                                        advertisedServices.Add(guid);
                                                    }
                                                }

                                                break;
                                            case "AdvManufactureSpecificData":
                                                // The value is Base64. Keys other than the two
                                                // handled here are ignored.
                                                manufacturerData = Convert.FromBase64String(rMsg[1]);
                                                break;
                                        }
                                    }
                                }
                            }

                            var discoverResult = new BleAdvertisementInfo(
                                peripheralInfo, rssi, connectable, advertisedServices, manufacturerData
                            );
                            // With no scan callback set, the peripheral is still cached by
                            // AddOrUpdatePeripheral, but the advertisement is discarded.
                            peripheralDiscoveredAction?.Invoke(discoverResult);
                        }

                        break;
                    case BleMessageType.PeripheralConnected:
                        ProcessPeripheralConnectedMessage(message);
                        break;
                    case BleMessageType.PeripheralDisconnected:
                        ProcessPeripheralDisconnectedMessage(message);
                        break;
                    case BleMessageType.ServicesDiscovered:
                        ProcessDiscoveredServicesMessage(message);
                        break;
                    case BleMessageType.CharacteristicsDiscovered:
                        ProcessDiscoveredCharacteristicsMessage(message);
                        break;
                    case BleMessageType.CharacteristicUpdated:
                        ProcessCharacteristicUpdatedMessage(message);
                        break;
                    case BleMessageType.CharacteristicWrote:
                        ProcessCharacteristicWroteMessage(message);
                        break;
                    case BleMessageType.CharacteristicNotificationEnabled:
                        ProcessNotificationEnabledMessage(message);
                        break;
                    // Runs the action stored by ReleaseInterface, then removes the receiver object
                    // and clears the static bridge.
                    case BleMessageType.HwInterfaceDeInitialized:
                        deInitializedAction?.Invoke();
                        CleanUpResources();
                        break;
                    case BleMessageType.HwInterfaceError:
                        // The error is parsed from the first item and written to the log.
                        if (message.Content.Count > 0)
                        {
                            var error = BleHwInterfaceError.ParseFromString(message.Content.First());
                            log.Error(error.ToString());
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(message.Type), message.Type,
                            "Unsupported message type");
                }
            }
        }

        /// <summary>
        /// Keyed by characteristic. The reply arrives as a CharacteristicUpdated message, where the
        /// callback is removed before the persistent update listeners run.
        /// </summary>
        public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<CharacteristicReadCallback>(characteristic) && Debug)
            {
                log.Debug(
                    $"There is already running request to read characteristics value for characteristics - [{characteristic}]");
            }

            callbacks.Add(characteristic, callback);
            OSXBluetoothLEReadCharacteristic(characteristic.Peripheral.Address, characteristic.Service.Id.OsxString(),
                characteristic.Id.OsxString());
        }

        /// <summary>
        /// The event entry is created on first registration, and later registrations add handlers
        /// to that same entry.
        /// </summary>
        public void RegisterCharacteristicUpdatedAction(BleCharacteristicInfo characteristic,
            CharacteristicUpdatedCallback action)
        {
            CheckDisposed();
            if (!characteristicUpdatedAction.ContainsKey(characteristic))
            {
                characteristicUpdatedAction.Add(characteristic, new WeakEvent<CharacteristicUpdatedCallback>());
            }

            characteristicUpdatedAction[characteristic] += action;
        }

        public void RegisterPeripheralDisconnectedAction(BlePeripheralInfo peripheral,
            PeripheralDisconnectedCallback action)
        {
            CheckDisposed();
            if (!peripheralDisconnectedAction.ContainsKey(peripheral))
            {
                peripheralDisconnectedAction.Add(peripheral, new WeakEvent<PeripheralDisconnectedCallback>());
            }

            peripheralDisconnectedAction[peripheral] += action;
        }

        /// <summary>
        /// Clears pending callbacks and the persistent disconnect listeners before telling the
        /// plugin to release, so a disconnection reported afterwards notifies nobody for this
        /// peripheral.
        /// </summary>
        public void ReleasePeripheral(BlePeripheralInfo peripheral)
        {
            CheckDisposed();
            callbacks.Clear(peripheral);
            UnregisterPeripheralDisconnectedAction(peripheral);
            OSXBluetoothLEReleasePeripheral(peripheral.Address);
        }

        /// <summary>
        /// Replaces any previous scan callback and rejects null. Service ids are converted with
        /// OsxString and joined with '|', so two ids give "id1|id2". A null or empty list passes
        /// null. allowDuplicates is always true.
        /// </summary>
        public void ScanForPeripheralsWithServices(List<Guid> services, PeripheralDiscoveredCallback callback)
        {
            CheckDisposed();
            peripheralDiscoveredAction = callback ??
                                         throw new ArgumentNullException(nameof(callback),
                                             "PeripheralDiscovered callback can not be null");
            string serviceIdsString = null;
            if (services != null && services.Count > 0)
            {
                serviceIdsString = string.Join("|", services.Select(s => s.OsxString()));
            }

            OSXBluetoothLEScanForPeripheralsWithServices(serviceIdsString, true);
        }

        /// <summary>
        /// The native scan is stopped before the callback is cleared. Advertisements that still
        /// arrive are cached but not delivered.
        /// </summary>
        public void StopScan()
        {
            CheckDisposed();
            OSXBluetoothLEStopScan();
            peripheralDiscoveredAction = null;
        }

        /// <summary>
        /// Keyed by characteristic. The plugin replies with CharacteristicNotificationEnabled, and
        /// later values arrive as CharacteristicUpdated messages for the persistent listeners.
        /// </summary>
        public void SubscribeCharacteristic(BleCharacteristicInfo characteristic,
            CharacteristicNotificationEnabledCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<CharacteristicNotificationEnabledCallback>(characteristic) && Debug)
            {
                log.Debug(
                    $"There is already running request to subscribe for notification/indication for characteristics {characteristic}");
            }

            callbacks.Add(characteristic, callback);
            OSXBluetoothLESubscribeCharacteristic(characteristic.Peripheral.Address,
                characteristic.Service.Id.OsxString(), characteristic.Id.OsxString());
        }

        /// <summary>
        /// Removes the whole entry, dropping every update listener for the characteristic at once.
        /// </summary>
        public void UnregisterCharacteristicUpdatedAction(BleCharacteristicInfo characteristic)
        {
            CheckDisposed();
            characteristicUpdatedAction.Remove(characteristic);
        }

        /// <summary>
        /// Also used by ReleasePeripheral. Handlers are removed before the entry is deleted.
        /// </summary>
        public void UnregisterPeripheralDisconnectedAction(BlePeripheralInfo peripheral)
        {
            CheckDisposed();
            if (peripheralDisconnectedAction.ContainsKey(peripheral))
            {
                peripheralDisconnectedAction[peripheral].RemoveAllHandlers();
                peripheralDisconnectedAction.Remove(peripheral);
            }
        }

        /// <summary>
        /// Unlike the other requests, this refuses a second write while one is pending for the same
        /// characteristic, returning false without sending. The refusal check comes before the data
        /// check, so an empty buffer during a pending write returns false rather than throwing.
        /// Null or empty data otherwise throws. Only WriteWithoutResponse sends withResponse false.
        /// Returns true once the request is handed to the plugin.
        /// </summary>
        public bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data,
            BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback callback)
        {
            CheckDisposed();
            if (callbacks.CallbackExists<CharacteristicWroteCallback>(characteristic))
            {
                if (Debug)
                {
                    log.Debug("There is already running request to write characteristics - " +
                              $"[{characteristic}]. This write request is refused");
                }

                return false;
            }

            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Data can not be empty", nameof(data));
            }

            callbacks.Add(characteristic, callback);
            var withResponse = writeType != BleCharacteristicWriteType.WriteWithoutResponse;
            OSXBluetoothLEWriteCharacteristic(characteristic.Peripheral.Address, characteristic.Service.Id.OsxString(),
                characteristic.Id.OsxString(), data, data.Length, withResponse);
            return true;
        }

        /// <summary>
        /// Backing fields for the explicit event accessors above. Dispose removes all their
        /// handlers.
        /// </summary>
        public WeakEvent<TEventHandler<IBleHwInterface, BleState>> bluetoothStateChanged;
        public WeakEvent<TEventHandler<IBleHwInterface, BleHwInterfaceError>> hwInterfaceError;

        /// <summary>
        /// Parses "properties|characteristicId|service", where the service part is itself
        /// "serviceId|peripheral" and the peripheral part is "peripheralId|name". The split limit
        /// of 3 keeps the nested '|' characters inside the last part.
        /// </summary>
        private class BleOsxCharacteristicInfo : BleCharacteristicInfo
        {
            private BleOsxCharacteristicInfo(Guid id, BleServiceInfo service, BleCharacteristicProperties properties) :
                base(
                    id, service, properties)
            {
            }

            public static BleCharacteristicInfo ParseFromString(string message)
            {
                if (string.IsNullOrEmpty(message))
                {
                    throw new ArgumentNullException(nameof(message));
                }

                var parsedMsg = message.Split(new[] { '|' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parsedMsg.Length < 3)
                {
                    throw new ArgumentException($"Invalid string [{message}]");
                }

                // The properties are a decimal integer bitmask cast directly to
                // BleCharacteristicProperties.
                if (!int.TryParse(parsedMsg[0], out var intProperties))
                {
                    throw new ArgumentException(
                        $"Invalid characteristic properties [{parsedMsg[0]}]. Properties mut be passed as int representing binary mask");
                }

                if (!Guid.TryParseExact(parsedMsg[1], "D", out var id))
                {
                    throw new ArgumentException(
                        $"Invalid characteristic id [{parsedMsg[1]}]. Characteristic ID be valid Guid string");
                }

                var service = BleOsxServiceInfo.ParseFromString(parsedMsg[2]);

                return new BleOsxCharacteristicInfo(id, service, (BleCharacteristicProperties) intProperties);
            }
        }

        /// <summary>
        /// Parses "peripheralId|name". The name is optional and becomes null when absent. Every
        /// failure is wrapped in BlePeripheralInfoParseException.
        /// </summary>
        private class BleOsxPeripheralInfo : BlePeripheralInfo
        {
            private BleOsxPeripheralInfo(string address, string name) : base(address, name)
            {
            }

            /// <summary>
            /// Lets the peripheral cache update the name on the shared instance.
            /// </summary>
            public void SetName(string name)
            {
                Name = name;
            }

            internal static BleOsxPeripheralInfo ParseFromString(string message)
            {
                if (string.IsNullOrEmpty(message))
                {
                    throw new BlePeripheralInfoParseException(
                        $"Unable to parse {typeof(BlePeripheralInfo)} from null",
                        new ArgumentNullException(nameof(message)));
                }

                string[] parsedMsg;
                try
                {
                    parsedMsg = message.Split(new[] {'|'}, 2, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (Exception e)
                {
                    throw new BlePeripheralInfoParseException(
                        $"Unable to parse {typeof(BlePeripheralInfo)} from '{message}', wrong message format", e);
                }

                try
                {
                    // The address is parsed as a hyphenated Guid and rewritten with OsxString, so
                    // different casings of the same UUID produce the same cache key.
                    return new BleOsxPeripheralInfo(Guid.ParseExact(parsedMsg[0], "D").OsxString(),
                        parsedMsg.Length > 1 ? parsedMsg[1] : null);
                }
                catch (Exception e)
                {
                    throw new BlePeripheralInfoParseException(
                        $"Unable to parse {typeof(BlePeripheralInfo)} from '{message}', " +
                        $"invalid peripheral address [{parsedMsg[0]}]. Address for OSX must be valid Guid string", e);
                }
            }
        }

        /// <summary>
        /// Parses "serviceId|peripheral". The split limit of 2 leaves the peripheral's own '|' for
        /// BleOsxPeripheralInfo to handle.
        /// </summary>
        private class BleOsxServiceInfo : BleServiceInfo
        {
            private BleOsxServiceInfo(Guid id, BlePeripheralInfo peripheral) : base(id, peripheral)
            {
            }

            public static BleServiceInfo ParseFromString(string message)
            {
                if (string.IsNullOrEmpty(message))
                {
                    throw new ArgumentNullException(nameof(message));
                }

                var parsedMsg = message.Split(new[] {'|'}, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parsedMsg.Length < 2)
                {
                    throw new ArgumentException($"Invalid string [{message}]");
                }

                if (!Guid.TryParseExact(parsedMsg[0], "D", out var id))
                {
                    throw new ArgumentException(
                        $"Invalid serviceHandler id [{parsedMsg[0]}]. Service ID must be valid Guid string");
                }

                var peripheral = BleOsxPeripheralInfo.ParseFromString(parsedMsg[1]);

                return new BleOsxServiceInfo(id, peripheral);
            }
        }

        /// <summary>
        /// Native callback signature: pointers to the object name, command and payload strings,
        /// which GetInterface reads with Marshal.PtrToStringAuto.
        /// </summary>
        private delegate void UnitySendMessageCallbackDelegate(IntPtr objectName, IntPtr commandName,
            IntPtr commandData);
    }
}
