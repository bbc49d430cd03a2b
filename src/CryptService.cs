/*
 * Static helpers that hash and encrypt strings. One gives an MD5 digest of lower-cased text. The
 * other two do DES encryption and decryption by building a DESCrypt from one private static key,
 * which is how DESDecrypt reverses DESEncrypt output.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Minonex.ORM.Service
{
    /// <summary>
    /// 前 缀：CryptService
    /// 功能描述：加密解密服务
    /// 建立时间：2010-8-16
    /// 版 本：Minonex.ORM V1.0
    /// </summary>
    public class CryptService
    {
        #region MD5密码散列

        /// <summary>
        /// MD5加密方法
        /// </summary>
        /// <param name="str">加密字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string Md5Encrypt(string str)
        {
            byte[] result;
            //转换大小写
            System.Text.Encoding enc = System.Text.Encoding.Default;
            // Input is lower-cased before encoding, so "Abc" and "abc" give the same digest, and a
            // null argument throws from ToLower. Bytes come from the system default encoding.
            byte[] buffer = enc.GetBytes(str.ToLower());

            result = HashAlgorithm.Create("MD5").ComputeHash(buffer);
            // BitConverter.ToString writes the 16-byte digest as upper-case hex pairs joined by
            // hyphens: 47 characters, 32 digits plus 15 hyphens.
            return BitConverter.ToString(result);
        }

        #endregion



        #region DESC加密解密
        //默认密钥
        private static string desPrivateKey = "<DES_PRIVATE_KEY>";

        /// <summary>
        /// 数据库连接字符串密码加密方法
        /// </summary> 
        public static string DESEncrypt(string strIn)
        {
            DESCrypt des = new DESCrypt(desPrivateKey);
            return des.Encrypt(strIn);
        }

        /// <summary>
        /// 数据库连接字符串密码解密方法
        /// </summary>
        /// <param name="encryptedString">加密后的字符串</param>
        /// <returns>明文字符串</returns>
        public static string DESDecrypt(string encryptedString)
        {
            DESCrypt des = new DESCrypt(desPrivateKey);
            return des.Decrypt(encryptedString);
        }
        #endregion
    }
}
