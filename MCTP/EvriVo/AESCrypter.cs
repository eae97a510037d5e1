/*
 * Encrypts and decrypts bytes and strings with AES. Encrypt and Decrypt hash the stored KEY and IV
 * with MD5, so they can be any length and always become 16 bytes. The string and Base64 helpers
 * wrap those two: text goes through the encoding, then Encrypt, then Base64, and the reverse path
 * undoes each step in the opposite order. A round trip needs the same KEY, IV and encoding on both
 * sides.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvriVo
{
    public class AESCrypter : ICrypter
    {
        /// <summary>
        /// Raw IV material, hashed before each use; changing it or KEY leaves earlier ciphertext
        /// unreadable through Encrypt/Decrypt.
        /// </summary>
        public byte[] IV { get; set; }
        public byte[] KEY { get; set; }

        public AESCrypter(byte[] iv, byte[] key)
        {
            IV = iv;
            KEY = key;
        }

        /// <summary>
        /// Decrypting needs the same encoding, since other bytes give a different MD5-derived key.
        /// </summary>
        public AESCrypter(Encoding encoding, string iv, string key)
        {
            IV = encoding.GetBytes(iv);
            KEY = encoding.GetBytes(key);
        }

        public byte[] Encrypt(byte[] data)
        {
            AesCryptoServiceProvider defProvider = new AesCryptoServiceProvider();
            // MD5 gives 16 bytes, which selects AES-128 and matches the 16-byte IV AES requires.
            defProvider.Key = new MD5CryptoServiceProvider().ComputeHash(KEY);
            defProvider.IV = new MD5CryptoServiceProvider().ComputeHash(IV);

            byte[] inputDataBytes = data;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, defProvider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputDataBytes, 0, inputDataBytes.Length);
                    // This pads and writes the last block, so output rounds up to the next
                    // multiple of 16 (5 bytes give 16, 16 give 32); ToArray must come after it.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        public byte[] Decrypt(byte[] data)
        {
            AesCryptoServiceProvider defProvider = new AesCryptoServiceProvider();
            defProvider.Key = new MD5CryptoServiceProvider().ComputeHash(KEY);
            defProvider.IV = new MD5CryptoServiceProvider().ComputeHash(IV);

            byte[] inputDataBytes = data;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, defProvider.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputDataBytes, 0, inputDataBytes.Length);
                    // A wrong key or IV, or truncated input, usually throws CryptographicException
                    // here at the padding check.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Key and IV are used unhashed, so the key must be 16, 24 or 32 bytes and the IV 16, or
        /// assigning them throws.
        /// </summary>
        public byte[] PureAESEncrypt(byte[] data, byte[] pureKey, byte[] pureIV)
        {
            AesCryptoServiceProvider defProvider = new AesCryptoServiceProvider();
            defProvider.Key = pureKey;
            defProvider.IV = pureIV;

            byte[] inputDataBytes = data;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, defProvider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputDataBytes, 0, inputDataBytes.Length);
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        public byte[] PureAESEDecrypt(byte[] data, byte[] pureKey, byte[] pureIV)
        {
            AesCryptoServiceProvider defProvider = new AesCryptoServiceProvider();
            defProvider.Key = pureKey;
            defProvider.IV = pureIV;

            byte[] inputDataBytes = data;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, defProvider.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputDataBytes, 0, inputDataBytes.Length);
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }

        public byte[] StringEncryptToByte(Encoding encoding, string data)
        {
            var bytes = encoding.GetBytes(data);
            return Encrypt(bytes);
        }

        public string ByteDncryptToString(Encoding encoding, byte[] data)
        {
            var bytes = Decrypt(data);
            return encoding.GetString(bytes);
        }

        public string EncryptToByteAndToBase64String(Encoding encoding, string data)
        {
            return Convert.ToBase64String(StringEncryptToByte(encoding, data));
        }

        public string FromBase64AndDecryptToString(Encoding encoding, string data)
        {
            // Invalid Base64 throws FormatException before any decryption.
            var bytes = Convert.FromBase64String(data);
            return ByteDncryptToString(encoding, bytes);
        }
    }
}
