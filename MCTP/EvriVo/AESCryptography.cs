/*
 * Encrypts text with AES and returns it as Base64, and decrypts such Base64 back to text. Both
 * methods derive the key from the password and the IV from API_KEY in the same way, so decryption
 * succeeds only with the same password and encoding. On any failure, each method returns an empty
 * string and puts the reason in errMsg.
 */
using System;
using System.Security.Cryptography; 
using System.Text;
using DalraNix;

namespace EvriVo
{
    public class AESCryptography
    { 
        /// <summary>
        /// 数据加密
        /// </summary>
        public static string Encrypt(Encoding encoding, string data, string pwd, out string errMsg)
        {
            string encrypted = string.Empty;
            errMsg = string.Empty;
            try
            {
                AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
                // The MD5 hash is 16 bytes, so AES runs with a 128-bit key.
                aes.Key = new MD5CryptoServiceProvider().ComputeHash(encoding.GetBytes(pwd));
                // The IV is fixed, so equal data and password always give equal output.
                aes.IV = new MD5CryptoServiceProvider().ComputeHash(encoding.GetBytes(API_KEY));

                byte[] src = encoding.GetBytes(data);
                using (ICryptoTransform encryptor = aes.CreateEncryptor()) {
                    // Default CBC mode with PKCS7 padding turns 5 input bytes into one 16-byte
                    // block, which becomes 24 Base64 characters.
                    byte[] dest = encryptor.TransformFinalBlock(src, 0, src.Length);
                    encrypted = Convert.ToBase64String(dest);
                }
            }
            catch (Exception ex)
            {
                errMsg = "AESCryptography EncryptFailed:" + ex.Message + "|" + ex.GetSimplifiedStackTrace();
                encrypted = string.Empty;
            }
            return encrypted;
        }

        /// <summary>
        /// 数据解密
        /// </summary>
        public static string Decrypt(Encoding encoding, string data, string pwd, out string errMsg)
        {
            string decrypted = string.Empty;
            errMsg = string.Empty;
            try
            {
                AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
                aes.Key = new MD5CryptoServiceProvider().ComputeHash(encoding.GetBytes(pwd));
                aes.IV = new MD5CryptoServiceProvider().ComputeHash(encoding.GetBytes(API_KEY));

                // Input that is not valid Base64 throws here and ends in the catch block.
                byte[] src = Convert.FromBase64String(data);
                
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // A wrong password or encoding usually fails at padding removal here.
                    byte[] dest = decryptor.TransformFinalBlock(src, 0, src.Length);
                    decrypted = encoding.GetString(dest);
                }
            }
            catch (Exception ex)
            {
               errMsg = "AESCryptography DecryptFailed:" + ex.Message + "|" + ex.GetSimplifiedStackTrace();

               decrypted = string.Empty;
            }
             
            return decrypted;

        }

        //KeyValue
        private static string API_KEY = "YOUR_API_KEY";
    }
}
