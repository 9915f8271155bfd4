/*
 * Formats service infos and sets of command-type flags for logs, expanding a flag set into the
 * enum members it contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class BleServiceExtension
    {
        /// <summary>
        /// Uses the same name-and-bracketed-address prefix as the peripheral format, then the
        /// service's ToString.
        /// </summary>
        public static string ToLogString(this BleServiceInfo info)
        {
            return $"{(info.Peripheral.Name.IsNullOrEmpty() ? "" : info.Peripheral.Name)}" +
                   $"[{info.Peripheral.Address}] / {info}";
        }
        
        /// <summary>
        /// Yields each defined member whose bits are all set, in Enum.GetValues order, which is by
        /// value. A zero-valued member passes HasFlag for any input.
        /// </summary>
        public static IEnumerable<CommandType> ToEnumerable(this CommandType commandTypes)
        {
            return ((CommandType[]) Enum.GetValues(typeof(CommandType)))
                .Where(flag => commandTypes.HasFlag(flag));
        }
        
        public static string ToLogString(this CommandType commandTypes)
        {
            // For example, a set holding only SetSystemWeight includes "SetSystemWeight" in the
            // list.
            return string.Join(", ", commandTypes.ToEnumerable());
        }
    }
}
