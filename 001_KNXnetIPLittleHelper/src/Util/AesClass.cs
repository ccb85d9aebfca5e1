/*
 * AES with a 16-character key; the cipher text is base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace KNXnetIPLittleHelper.Util
{
    public static class AesClass
    {
        public static string AesEncrypt(string text, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToBase64String(Transform(key, true, data));
        }

        /// <summary>
        /// Throws CryptographicException when the key is not the one the text was made with.
        /// </summary>
        public static string AesDecrypt(string text, string key)
        {
            return Encoding.UTF8.GetString(Transform(key, false, Convert.FromBase64String(text)));
        }

        private static byte[] Transform(string key, bool encrypt, byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
