/*
 * Encrypts text with AES under a SHA-256 hash of a key string and reverses it; the output carries
 * its own IV, so the two methods need only the same key string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace iSpyCentral
{
    /// <summary>
    /// Symmetric encryption of short texts (reset links, sign-up tokens, remembered sign-ins) with a key such as the EncryptKey setting.
    /// </summary>
    public static class EncDec
    {
        public static string EncryptData(string text, string key)
        {
            using (var aes = CreateAes(key))
            using (var ms = new MemoryStream())
            {
                // The IV goes in clear ahead of the ciphertext: the output is the IV followed by
                // the encrypted UTF-8 bytes, Base64 encoded.
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                // The CryptoStream is disposed just above, which writes the final padded block;
                // read any earlier, the array would lack it.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Decrypts what EncryptData made; text that it did not make gives "".
        /// </summary>
        public static string DecryptData(string text, string key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text);
                using (var aes = CreateAes(key))
                {
                    var iv = new byte[aes.IV.Length];
                    // The leading 16 bytes are the IV; input that is short or not Base64, a wrong
                    // key or bad padding throws and yields "".
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                // The 32-byte hash makes any key string an AES-256 key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
