/*
 * Turns a text message from the native BLE plugin into a typed message. The text is split on '~',
 * the first field names the message kind, and the remaining fields become Content in their
 * original order. TypeFromString matches kind names exactly against a fixed set of strings, and
 * any other name throws, so both sides must agree on spelling. The constructor is private, so
 * ParseStringMessage is the only way to build an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public class BleBaseMessage
    {
        /// <summary>
        /// This string maps to BleMessageType.HwInterfaceDeInitialized even though it reads
        /// HwInterfaceReleased; TypeFromString matches the string value, not the constant name.
        /// </summary>
        private const string HwInterfaceDeInitializedMessage = "HwInterfaceReleased";
        private const string HwInterfaceErrorMessage = "HwInterfaceError";
        private const string HwInterfaceLogMessage = "HwInterfaceLog";
        private const string ManagerStateUpdatedMessage = "ManagerStateUpdated";
        private const string PeripheralDiscoveredMessage = "PeripheralDiscovered";
        private const string PeripheralConnectedMessage = "PeripheralConnected";
        private const string PeripheralDisconnectedMessage = "PeripheralDisconnected";
        private const string ServicesDiscoveredMessage = "ServicesDiscovered";
        private const string CharacteristicsDiscoveredMessage = "CharacteristicsDiscovered";
        private const string CharacteristicUpdatedMessage = "CharacteristicUpdated";
        private const string CharacteristicWroteMessage = "CharacteristicWrote";
        private const string CharacteristicNotificationEnabledMessage = "CharacteristicNotificationEnabled";

        public BleMessageType Type { get; }

        /// <summary>
        /// Holds the fields after the kind, unchanged and in order; it is empty when the message is
        /// only the kind name.
        /// </summary>
        public IReadOnlyList<string> Content { get; }

        private BleBaseMessage(BleMessageType type, IEnumerable<string> content)
        {
            Type = type;
            // Copied into a list so Content is a fixed snapshot rather than a lazily re-run query.
            Content = content.ToList();
        }

        public static BleBaseMessage ParseStringMessage(string message)
        {
            // Both null and empty input throw ArgumentNullException.
            if (message.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(message));
            }

            // For example, CharacteristicUpdated~a~b splits into three fields, which gives type
            // CharacteristicUpdated and Content a, b.
            var elements = message.Split(new[] { '~' });
            if (elements.Length == 0)
            {
                throw new ArgumentException($"Ble message from native plugin can not be parsed - ${message}");
            }

            // An unknown first field makes TypeFromString throw ArgumentOutOfRangeException before
            // any content check runs.
            var messageType = TypeFromString(elements[0]);
            if (messageType != BleMessageType.HwInterfaceDeInitialized && elements.Length < 1)
            {
                throw new ArgumentException($"Invalid native plugin message. Message has to contain some content data - ${message}");
            }
            // Drops the kind field and keeps the rest, so a message with no '~' yields empty
            // Content.
            return new BleBaseMessage(messageType, elements.Skip(1).Take(elements.Length - 1));
        }

        /// <summary>
        /// Uses an exact, case-sensitive switch over the twelve known strings; log messages arrive
        /// as HwInterfaceLog and map to BleMessageType.Log.
        /// </summary>
        private static BleMessageType TypeFromString(string messageTypeStr)
        {
            switch (messageTypeStr)
            {
                case HwInterfaceLogMessage:
                    return BleMessageType.Log;
                case ManagerStateUpdatedMessage:
                    return BleMessageType.ManagerStateUpdated;
                case PeripheralDiscoveredMessage:
                    return BleMessageType.PeripheralDiscovered;
                case PeripheralConnectedMessage:
                    return BleMessageType.PeripheralConnected;
                case PeripheralDisconnectedMessage:
                    return BleMessageType.PeripheralDisconnected;
                case ServicesDiscoveredMessage:
                    return BleMessageType.ServicesDiscovered;
                case CharacteristicsDiscoveredMessage:
                    return BleMessageType.CharacteristicsDiscovered;
                case CharacteristicUpdatedMessage:
                    return BleMessageType.CharacteristicUpdated;
                case CharacteristicWroteMessage:
                    return BleMessageType.CharacteristicWrote;
                case HwInterfaceDeInitializedMessage:
                    return BleMessageType.HwInterfaceDeInitialized;
                case HwInterfaceErrorMessage:
                    return BleMessageType.HwInterfaceError;
                case CharacteristicNotificationEnabledMessage:
                    return BleMessageType.CharacteristicNotificationEnabled;
                default:
                    throw new ArgumentOutOfRangeException(nameof(messageTypeStr), messageTypeStr, "message type string can not be mapped to any known message type");
            }
        }
    }
}
