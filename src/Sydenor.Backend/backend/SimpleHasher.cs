/*
 * Produces MD5 digests of input prefixed by a fixed 8-byte salt. The salt is derived by PBKDF2
 * exactly as SimpleCryptor derives its key. Raw bytes give raw digest bytes, while streams and
 * strings give a string form through StringUtils.BytesToString. CheckHash recomputes a digest and
 * compares it, ignoring case.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Sydenor.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils
{
    public static class SimpleHasher
    {
        public const int HashStringLength = 32;

        /// <summary>
        /// Derived once on first use and then reused as the prefix for every hash.
        /// </summary>
        static readonly Lazy<byte[]> salt = new Lazy<byte[]>(GenGibberish);

        /// <summary>
        /// Returns the 16-byte salted MD5; null or empty input comes back unchanged rather than
        /// hashed.
        /// </summary>
        public static byte[] Hash(byte[] input)
        {
            if (input == null || input.Length == 0)
            {
                return input;
            }
            var hashAlgorithm = CreateAlgorithm();
            hashAlgorithm.TransformBlock(input, 0, input.Length, null, 0);
            // Finishing with an empty final block completes the digest so that Hash becomes
            // readable.
            hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
            return hashAlgorithm.Hash;
        }


        public static string Hash(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            // The instance already contains the salt, so the stream's bytes are hashed after it.
            var bin = CreateAlgorithm().ComputeHash(stream);
            return StringUtils.BytesToString(bin);
        }

        public static string Hash(string input, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input))
            {
                // Null or empty strings yield null instead of a digest.
                return null;
            }
            return Hash(new StringReaderStream(input, encoding));
        }

        public static string Hash(string input)
        {
            // Unicode is UTF-16, so Hash("a") and HashUtf8("a") give different digests.
            return Hash(input, Encoding.Unicode);
        }

        public static string HashUtf8(string input)
        {
            return Hash(input, Encoding.UTF8);
        }

        /// <summary>
        /// The string must be hashed with the same encoding used to make the stored hash.
        /// </summary>
        public static bool CheckHash(string input, string hash, Encoding encoding)
        {
            var inputHashed = Hash(input, encoding);
            if (inputHashed == null)
            {
                // Empty or null input matches only a null hash.
                return hash == null;
            }
            return inputHashed.Equals(hash, StringComparison.OrdinalIgnoreCase);
        }

        public static bool CheckHash(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.Unicode);
        }

        public static bool CheckHashUtf8(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.UTF8);
        }

        /// <summary>
        /// Each call returns a fresh MD5 instance already fed with the salt, so no state is shared
        /// between hashes.
        /// </summary>
        static HashAlgorithm CreateAlgorithm()
        {
#pragma warning disable CA5351
            var md5 = MD5.Create();
#pragma warning restore CA5351
            md5.Initialize();
            var s = salt.Value;
            md5.TransformBlock(s, 0, s.Length, null, 0);
            return md5;
        }

        static byte[] GenGibberish()
        {
            var gibberishSalt = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            using (var gibberish = new Rfc2898DeriveBytes("PASSWORD_PLACEHOLDER", gibberishSalt, 100))
            {
                return gibberish.GetBytes(8);
            }
        }
    }
}
