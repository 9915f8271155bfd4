/*
 * An immutable device command made of a type, an optional parameter object and an optional
 * callback. The code that executes the command reads the parameter with GetTypedParam and reports
 * back through InvokeAction or InvokeSuccessAction. Both wrap the command's own Type and a
 * response code into a CommandResponseStatus before calling the callback.
 */
using System;

namespace Sydenor.Backend.Device.Commands
{
    public sealed class Command
    {
        public CommandType Type { get; }
        public CommandAction Action { get; }
        public object Parameters { get; }

        public bool GetTypedParam<T>(out T typedParam)
        {
            // A type-pattern test: a null Parameters never matches, so the method returns false
            // with default(T).
            if (Parameters is T typed)
            {
                typedParam = typed;
                return true;
            }

            typedParam = default(T);
            return false;
        }

        /// <summary>
        /// A command without parameters, so GetTypedParam always returns false for it.
        /// </summary>
        public Command(CommandType type, CommandAction action) : this(type, null, action)
        {
        }

        public Command(CommandType type, object parameters, CommandAction action)
        {
            Type = type;
            Action = action;
            Parameters = parameters;
        }

        public void InvokeAction(CommandResponseCode responseCode, object responseData = null)
        {
            // When no callback was given, reporting a result does nothing.
            Action?.Invoke(new CommandResponseStatus(Type, responseCode), responseData);
        }

        public void InvokeSuccessAction(object responseData = null)
        {
            Action?.Invoke(new CommandResponseStatus(Type, CommandResponseCode.Success), responseData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash combines the type, callback and parameters with a multiplier of 397 and
                // wraps on overflow. Example: type value 2 with no callback and no parameters
                // gives 2*397 = 794, then 794^0 = 794, then 794*397 = 315218.
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
