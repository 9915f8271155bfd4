/*
 * Carries the outcome of a BLE operation: a success flag, an optional error and, in the generic
 * form, the returned data, all settable after construction.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public class BleResponse
    {
        public bool IsSuccess { get; set; }

        public BleHwInterfaceError Error { get; set; }

        public override string ToString() => (IsSuccess ? "Success" : "Fail") + "\n" + (Error == null ? "" : Error.ToString());
    }

    public class BleResponse<T> : BleResponse
    {
        public T Data { get; set; }

        /// <summary>
        /// Appends Data on its own line after the base text.
        /// </summary>
        public override string ToString() => base.ToString() + "\n" + Data;
    }
}
