using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class ControlPointResponseValueExtension
    {
        public static CommandResponseCode ToDeviceCommandResponseCode(this ControlPointResponseValue resultCode)
        {
            switch (resultCode)
            {
                case ControlPointResponseValue.Success: return CommandResponseCode.Success;
                case ControlPointResponseValue.InvalidParameter: return CommandResponseCode.InvalidParameter;
                case ControlPointResponseValue.NotSupported: return CommandResponseCode.NotSupported;
                case ControlPointResponseValue.OperationFailed:
                case ControlPointResponseValue.ControlNotPermitted: return CommandResponseCode.OperationFailed;
                default: return CommandResponseCode.UnexpectedResult;
            }
        }
    }
}
