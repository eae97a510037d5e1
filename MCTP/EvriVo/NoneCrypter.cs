/*
 * An ICrypter that leaves bytes unchanged and only converts between text, bytes and Base64.
 */
using System;
using System.Text;

namespace EvriVo
{
    public class NoneCrypter : ICrypter
    {
        public byte[] Encrypt(byte[] data)
        {
            // Returns the same array, not a copy.
            return data;
        }

        public byte[] Decrypt(byte[] data)
        {
            return data;
        }

        public string ByteDncryptToString(Encoding encoding, byte[] data)
        {
            return encoding.GetString(data);
        }

        public byte[] StringEncryptToByte(Encoding encoding, string data)
        {
            return encoding.GetBytes(data);
        }

        public string EncryptToByteAndToBase64String(Encoding encoding, string data)
        {
            // This Base64 holds plain text bytes, so AESCrypter cannot decode it, nor the reverse.
            return Convert.ToBase64String(encoding.GetBytes(data));
        }

        public string FromBase64AndDecryptToString(Encoding encoding, string data)
        {
            return encoding.GetString(Convert.FromBase64String(data));
        }
    }
}
