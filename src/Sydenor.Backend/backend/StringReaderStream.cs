using System.IO;
using System.Text;

namespace Sydenor.Backend.Utils
{
    // A read-only stream of a string's bytes in the given encoding (e.g. to hash a string as a stream).
    public class StringReaderStream : MemoryStream
    {
        public StringReaderStream(string input, Encoding encoding) : base(encoding.GetBytes(input), false)
        {
        }
    }
}
