/*
 * Wraps AES in CBC mode with zero padding. Encrypt turns a string into Base64 ciphertext, and
 * Decrypt reverses it. Both use the instance's fixed key and IV strings, whose UTF-8 bytes become
 * the key and IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EtsParaCreator.Common
{
    class de_encrypt
    {
        /// <summary>
        /// The UTF-8 byte count of this string sets the key size, so it must stay 16, 24 or 32
        /// bytes. The IV string must give 16 bytes, the default block size.
        /// </summary>
        private string encryptKey = "0000000000000000";
        private string enIv = "0000000000000000";

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="toEncrypt">明文（待加密）</param>
        /// <param name="key">密钥</param>
        private string AESEncrypt(string toEncrypt, string key, string iv)
        {
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
            byte[] ivArray = UTF8Encoding.UTF8.GetBytes(iv);
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV = ivArray;
            rDel.Mode = CipherMode.CBC;
            // Zero padding fills the last block with 0x00 bytes, so "abc" (3 bytes) becomes one
            // 16-byte block and 24 Base64 characters. The padding carries no length, which is why
            // AESDecrypt strips trailing zeros by hand.
            rDel.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="toDecrypt">密文（待解密）</param>
        /// <param name="key">密钥</param>
        private string AESDecrypt(string toDecrypt, string key, string iv)
        {
            byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
            byte[] ivArray = UTF8Encoding.UTF8.GetBytes(iv);
            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV = ivArray;
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            int len = resultArray.Length;
            if (len < 1)
                return "";
            // Walks back from the last byte past every 0x00. For "abc" plus 13 zeros, len stops at
            // 2 and three bytes are decoded. Zero bytes that ended the original text are dropped
            // as well.
            len--;
            while (resultArray[len] == 0x00)
            {
                if (len < 1) { break; };
                len--;
            }

            // If every byte was 0x00, len reaches 0 and the zero check gives a count of 0, so an
            // empty string is returned.
            return UTF8Encoding.UTF8.GetString(resultArray, 0, resultArray[len] == 0x00 ? 0 : len + 1);

        }

        public string Encrypt(string str)
        {
            return AESEncrypt(str, encryptKey, enIv);
        }

        public string Decrypt(string str)
        {
            return AESDecrypt(str, encryptKey, enIv);
        }
    }
}
