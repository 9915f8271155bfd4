/*
 * Encrypts and decrypts bytes, and strings as Base64 text, with a single DES instance created
 * lazily. Its 8-byte key is derived by PBKDF2 from a fixed passphrase and salt, so the same key
 * results on every run. Null or empty input is returned unchanged in every direction.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.Utils
{
    public static class SimpleCryptor
    {
        /// <summary>
        /// Lazy creates the algorithm once on first use and shares it; each call then builds its
        /// own encryptor or decryptor from it.
        /// </summary>
        static readonly Lazy<SymmetricAlgorithm> algorithm = new Lazy<SymmetricAlgorithm>(CreateAlgorithm);

        public static byte[] Encrypt (byte [] input)
        {
            if (input == null || input.Length == 0)
            {
                return input;
            }
            // With the default PKCS7 padding the output is a whole number of 8-byte blocks. For
            // example, 5 bytes grow to 8 and 8 bytes grow to 16.
            return algorithm.Value.CreateEncryptor().TransformFinalBlock(input, 0, input.Length);
        }

        public static byte[] Decrypt(byte[] input)
        {
            if (input == null || input.Length == 0)
            {
                return input;
            }
            return algorithm.Value.CreateDecryptor().TransformFinalBlock(input, 0, input.Length);
        }

        public static string Encrypt(string input, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            // The chosen encoding is part of the format: Decrypt must be given the same one, and
            // Unicode here means UTF-16.
            return Convert.ToBase64String(Encrypt(encoding.GetBytes(input)));
        }

        public static string Encrypt(string input)
        {
            return Encrypt(input, Encoding.Unicode);
        }

        public static string EncryptAscii(string input)
        {
            return Encrypt(input, Encoding.ASCII);
        }

        public static string Decrypt(string input, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            // Text that is not Base64 throws FormatException; bytes that do not decrypt to valid
            // padding throw CryptographicException.
            var bytes = Convert.FromBase64String(input);
            bytes = Decrypt(bytes);
            return encoding.GetString(bytes);
        }

        public static string Decrypt(string input)
        {
            return Decrypt(input, Encoding.Unicode);
        }

        public static string DecryptAscii(string input)
        {
            return Decrypt(input, Encoding.ASCII);
        }

        static SymmetricAlgorithm CreateAlgorithm()
        {
            var tdsp = DES.Create();
#pragma warning disable CA5358 // Review cipher mode usage with cryptography experts
            tdsp.Mode = CipherMode.ECB;
#pragma warning restore CA5358 // Review cipher mode usage with cryptography experts
            // 8 bytes matches DES's key size.
            tdsp.Key = GenGibberish();
            return tdsp;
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
