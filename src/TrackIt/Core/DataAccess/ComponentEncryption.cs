/*
 * Turns a string into Base64 text and back. EncryptData and DecryptData are inverses only while
 * the key setting stays the same, since both build their AES object through CreateAes.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Reversible encryption of stored passwords: AES with a key made from the
    /// PasswordEncryptionKey setting, and a new initialisation vector put before each cipher text.
    /// </summary>
    public static class ComponentEncryption
    {
        /// <summary>
        /// Equals the AES block size, which is the length of the IV that EncryptData writes first.
        /// </summary>
        private const int InitializationVectorLength = 16;

        public static string EncryptData(string data)
        {
            // Null passes through unchanged and never reads the key setting; DecryptData does the
            // same.
            if (data == null)
            {
                return null;
            }
            using (Aes aes = CreateAes())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(data);
                byte[] cipherBytes = aes.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                // Output layout is 16 IV bytes, then the cipher text; Aes.Create makes a random IV
                // for each new object, so encrypting the same input twice gives different text.
                return Convert.ToBase64String(aes.IV.Concat(cipherBytes).ToArray());
            }
        }

        public static string DecryptData(string data)
        {
            if (data == null)
            {
                return null;
            }
            byte[] bytes = Convert.FromBase64String(data);
            using (Aes aes = CreateAes())
            {
                aes.IV = bytes.Take(InitializationVectorLength).ToArray();
                // The cipher text starts right after the 16 IV bytes read above.
                byte[] plainBytes = aes.CreateDecryptor().TransformFinalBlock(bytes, InitializationVectorLength, bytes.Length - InitializationVectorLength);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (SHA256 sha256 = SHA256.Create())
            {
                // SHA-256 always yields 32 bytes, so the key is AES-256 whatever the setting's
                // length.
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["PasswordEncryptionKey"]));
            }
            return aes;
        }
    }
}
