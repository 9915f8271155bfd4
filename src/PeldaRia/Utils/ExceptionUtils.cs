using System;

namespace PeldaRia.Utils
{
    public static class ExceptionUtils
    {
        /// <summary>
        /// The exception in full (type, message, stack trace, inner exceptions) for logs; never throws, even when
        /// the exception's own ToString does.
        /// </summary>
        public static string StrictToString(this Exception exception)
        {
            if (exception == null)
                return "null";

            try
            {
                return exception.ToString();
            }
            catch (Exception e)
            {
                return $"{exception.GetType().FullName}: {exception.Message} (ToString failed: {e.GetType().Name})" +
                       Environment.NewLine + exception.StackTrace;
            }
        }
    }
}
