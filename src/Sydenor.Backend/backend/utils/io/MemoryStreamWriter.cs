/*
 * A BinaryWriter over its own MemoryStream whose written bytes can be taken out as an array.
 */
using System.IO;

namespace Sydenor.Backend.Utils.IO
{
    public class MemoryStreamWriter : BinaryWriter
    {
        public MemoryStreamWriter()
            : base(new MemoryStream()) { }

        public MemoryStreamWriter(int initialSize)
            : base(new MemoryStream(initialSize)) { }

        /// <summary>
        /// The stream writes into the caller's array and cannot grow beyond it. ToArray then
        /// returns the whole array, however many bytes were written.
        /// </summary>
        public MemoryStreamWriter(byte[] fixedBuffer)
            : base(new MemoryStream(fixedBuffer)) { }

        public byte[] GetBytes()
        {
            // ToArray returns a new copy of the stream's contents.
            return ((MemoryStream)OutStream).ToArray();
        }
    }
}
