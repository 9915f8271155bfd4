/*
 * Turns UTF-8 text into gzip bytes and back, and reads base64 text that holds zlib data. Each
 * method turns null into null; otherwise it hands the decompressing stream to ReadUtf8, which
 * reads it to the end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>Compressed text encodings: gzip bytes and base64 of zlib data, with UTF-8 text.</summary>
    public static class EncoderUtils
    {
        /// <summary>Decodes base64, inflates the zlib stream (RFC 1950) and reads it as UTF-8; null stays null.</summary>
        public static string FromBase64ZlibCompressedString(string base64)
        {
            if (base64 == null)
                return null;

            using (var input = new MemoryStream(Convert.FromBase64String(base64)))
            using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
                return ReadUtf8(zlib);
        }

        public static byte[] ToGzipBytes(string text)
        {
            if (text == null)
                return null;

            // Disposing the gzip stream writes its final block and trailer into output and closes
            // it. ToArray still works on a closed MemoryStream, so it must come after the using
            // block, or the bytes would be incomplete.
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }

        public static string UncompressGzipToString(byte[] data)
        {
            if (data == null)
                return null;

            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                return ReadUtf8(gzip);
        }

        private static string ReadUtf8(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
