// Replacement for AiUnity's AssertException (headless): thrown by a target when an assert-level event must stop
// the program.
using System;

namespace AiUnity.NLog.Core.Common
{
    public partial class AssertException : Exception
    {
        public AssertException(string message, Exception innerException) : base(message, innerException) { }
    }
}
