/*
 * Immutable result of a command, pairing its type with a response code. IsSuccess is true only for
 * Success, so TypeMismatch and every other code count as failures.
 */
namespace Sydenor.Backend.Device.Commands
{
    public sealed class CommandResponseStatus
    {
        public CommandResponseCode ResponseCode { get; }
        public CommandType Type { get; }
        public bool IsSuccess => ResponseCode == CommandResponseCode.Success;

        public CommandResponseStatus(CommandType type, CommandResponseCode responseCode)
        {
            ResponseCode = responseCode;
            Type = type;
        }
    }
}
