/*
 * Identifies a BLE peripheral by its address. Subclasses may change the display name, but the name
 * plays no part in equality or hashing, so the object stays a stable dictionary key while the name
 * changes.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public abstract class BlePeripheralInfo
    {
        public string Name { get; protected set; }

        public string Address { get; }

        protected BlePeripheralInfo(string address, string name)
        {
            Address = address;
            Name = name;
        }

        /// <summary>
        /// Null input returns false instead of throwing.
        /// </summary>
        public bool MatchAddress(string address) => address?.Equals(Address) ?? false;

        /// <summary>
        /// Equal only for the same concrete subclass and the same address, compared ordinally and
        /// case-sensitively.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            return Address.Equals(((BlePeripheralInfo) other).Address);
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

        /// <summary>
        /// A nameless peripheral prints as its type name followed by the address in brackets.
        /// </summary>
        public override string ToString() => $"{GetType().Name}: {(string.IsNullOrEmpty(Name) ? "" : Name + " ")}[{Address}]";
    }
}
