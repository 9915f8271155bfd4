/*
 * Holds an error from the BLE hardware layer, with an optional numeric code and domain, and parses
 * it from a pipe-separated text form.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public class BleHwInterfaceError
    {
        public int? Code { get; }

        public string Domain { get; }

        public string Description { get; }

        public BleHwInterfaceError(int? code, string domain, string description)
        {
            Code = code;
            Domain = domain;
            Description = description;
        }

        public BleHwInterfaceError(string description) : this(null, null, description)
        {
        }

        public override string ToString()
        {
            // The detailed multi-line form needs both a code and a domain; otherwise only the
            // description is printed.
            if (Code.HasValue && Domain != null)
            {
                return $"BleHWPluginError:\n-Domain: {Domain}\n-Code: {Code}\n-Description: {Description}";
            }

            return "BleHWPluginError:-Description: " + Description;
        }

        public static BleHwInterfaceError ParseFromString(string message)
        {
            // Splits into at most three parts and drops empty ones; null input, or text made only
            // of separators, returns null.
            var slices = message?.Split(new[] { '|' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (slices == null || slices.Length == 0)
            {
                return null;
            }

            // For example, Net|42|timeout gives domain Net, code 42 and description timeout. Any
            // other shape, such as a non-numeric middle part, keeps the whole original text as the
            // description.
            if (slices.Length == 3 && int.TryParse(slices[1], out var code))
            {
                return new BleHwInterfaceError(code, slices[0], slices[2]);
            }

            return new BleHwInterfaceError(message);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = Code.GetHashCode();
                hash = (hash * 397) ^ (Domain != null ? Domain.GetHashCode() : 0);
                hash = (hash * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
