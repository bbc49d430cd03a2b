/*
 * Encrypts and decrypts strings with DES, taking both the key and the IV from one MD5 hash of the
 * key string. Encrypt goes from UTF-8 bytes to cipher bytes to Base64, and Decrypt takes the same
 * path in reverse.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 功能描述：DES 加密解密；8 字节密钥与向量取自密钥字符串的 MD5 散列，密文为 Base64
    /// </summary>
    internal class DESCrypt
    {
        private byte[] key = new byte[8];
        private byte[] iv = new byte[8];

        public DESCrypt(string key)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            // The first 8 of the 16 hash bytes become the key and the last 8 become the IV.
            Array.Copy(hash, 0, this.key, 0, 8);
            Array.Copy(hash, 8, iv, 0, 8);
        }

        public string Encrypt(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(Transform(data, new DESCryptoServiceProvider().CreateEncryptor(key, iv)));
        }

        public string Decrypt(string encryptedText)
        {
            byte[] data = Convert.FromBase64String(encryptedText);
            return Encoding.UTF8.GetString(Transform(data, new DESCryptoServiceProvider().CreateDecryptor(key, iv)));
        }

        private static byte[] Transform(byte[] data, ICryptoTransform transform)
        {
            MemoryStream ms = new MemoryStream();
            // Disposing the CryptoStream flushes the final padded block into ms before ToArray
            // reads it.
            using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
            {
                cs.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }
    }
}
