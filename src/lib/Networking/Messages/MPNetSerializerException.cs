/*
 * Exception thrown by MPNetSerializer when a type code or body fails to read or write. The
 * original error is kept as the inner exception.
 */
using System;

namespace MPCommon.Messages
{
    public class MPNetSerializerException : Exception
    {
        public MPNetSerializerException()
        {
        }
        
        public MPNetSerializerException(string message)
            : base(message)
        {
        }

        public MPNetSerializerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
