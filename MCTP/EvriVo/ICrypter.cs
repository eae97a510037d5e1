/*
 * The shared contract lets callers swap AESCrypter and NoneCrypter while keeping the same byte,
 * string and Base64 calls.
 */
using System.Text;

namespace EvriVo
{
    public interface ICrypter
    {
        byte[] Encrypt(byte[] data);

        byte[] Decrypt(byte[] data);

        byte[] StringEncryptToByte(Encoding encoding, string data);

        string ByteDncryptToString(Encoding encoding, byte[] data);

        string EncryptToByteAndToBase64String(Encoding encoding, string data);

        string FromBase64AndDecryptToString(Encoding encoding, string data);
    }
}
