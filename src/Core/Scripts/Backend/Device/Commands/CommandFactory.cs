/*
 * Creates Commands for each supported request and turns a typed result callback into the untyped
 * CommandAction that Command stores. Callbacks with no result use the plain adapter. Callbacks
 * with a nullable value-type result use the struct adapter, which type-checks the response data.
 * When the data does not match, the callback still runs, but with a TypeMismatch status and no
 * data.
 */
using System;

using Sydenor.Backend.Device.Calibration;

namespace Sydenor.Backend.Device.Commands
{
    public static class CommandFactory
    {
        public static Command GetBatteryLevel(Action<CommandResponseStatus, int?> action = null)
        {
            // The int? callback selects the struct adapter, so response data must be a boxed int
            // or null.
            return new Command(CommandType.GetBatteryLevel, InjectCommandAction(action));
        }

        public static Command GetCrankLength(Action<CommandResponseStatus, double?> action = null)
        {
            return new Command(CommandType.RequestCrankLength, InjectCommandAction(action));
        }

        public static Command SetCrankLength(double crankLength, Action<CommandResponseStatus> action = null)
        {
            // The crank length is boxed into Parameters, where a handler can read it with
            // GetTypedParam<double>.
            return new Command(CommandType.SetCrankLength, crankLength, InjectCommandAction(action));
        }

        public static Command SetTargetPower(int targetPower, Action<CommandResponseStatus, int?> action = null)
        {
            // A boxed double response would count as a mismatch here, because the callback expects
            // int.
            return new Command(CommandType.SetTargetPower, targetPower, InjectCommandAction(action));
        }

        public static Command SetTargetSlope(double targetSlope, Action<CommandResponseStatus, double?> action = null)
        {
            return new Command(CommandType.SetTargetSlope, targetSlope, InjectCommandAction(action));
        }

        public static Command SetSystemWeight(Action<CommandResponseStatus> action = null)
        {
            return new Command(CommandType.SetSystemWeight, InjectCommandAction(action));
        }

        /// <summary>
        /// The callback's type argument is a nullable value type, so the struct adapter applies and
        /// the data must be a boxed RollDownCalibrationType.
        /// </summary>
        public static Command GetCalibrationType(Action<CommandResponseStatus, RollDownCalibrationType?> action = null)
        {
            return new Command(CommandType.GetRollDownCalibrationType, InjectCommandAction(action));
        }

        public static Command RequestFtmsControl(Action<CommandResponseStatus> action = null)
        {
            return new Command(CommandType.RequestFtmsControl, InjectCommandAction(action));
        }

        #region Private Methods

        private static CommandAction InjectCommandAction(Action<CommandResponseStatus> action)
        {
            if (action == null)
            {
                // Returning null leaves Command.Action empty, so InvokeAction becomes a no-op.
                return null;
            }

            // Any response data is discarded, because this callback only takes a status.
            return (status, data) =>
            {
                action(status);
            };
        }

        private static CommandAction InjectCommandAction<T>(Action<CommandResponseStatus, T?> action) where T : struct
        {
            if (action == null)
            {
                return null;
            }

            return (status, data) =>
            {
                // if exact-typed callback is required, allow one to ask what he wants
                if (data != null && !(data is T))
                {
                    // The original command type is kept but the code is replaced by TypeMismatch.
                    // Example: a boxed long sent to an int? callback fails the is-int test and
                    // arrives as TypeMismatch with null.
                    action(new CommandResponseStatus(status.Type, CommandResponseCode.TypeMismatch), null);
                    return;
                }

                // Null data passes the check and casts to a null T?, with the original status
                // unchanged.
                action(status, (T?)data);
            };
        }

        /// <summary>
        /// Reference-type counterpart of the struct adapter: the same mismatch rule applies, but it
        /// passes default(T) instead of a nullable.
        /// </summary>
        private static CommandAction InjectCommandAction<T>(Action<CommandResponseStatus, T> action) where T : class
        {
            if (action == null)
            {
                return null;
            }

            return (status, data) =>
            {
                // if exact-typed callback is required, allow one to ask what he wants
                if (data != null && !(data is T))
                {
                    action(new CommandResponseStatus(status.Type, CommandResponseCode.TypeMismatch), default(T));
                    return;
                }

                // as T yields null when the data is null.
                action(status, data as T);
            };
        }

        #endregion
    }
}
