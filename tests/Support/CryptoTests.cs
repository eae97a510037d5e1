/*
 * Checks that AESCrypter and the static AESCryptography give interchangeable Base64 ciphertext for
 * the same key strings. It also checks that decrypting with the wrong key string returns an empty
 * string and an error message rather than throwing.
 */
using System.Text;
using EvriVo;
using Xunit;

namespace Tests.Support
{
    public class CryptoTests
    {
        // Both hash the key and IV strings with MD5; 022 takes its IV string from its own API_KEY.
        [Fact]
        public void AesCrypterRoundTripsAndAESCryptographyReadsItsOutput()
        {
            const string text = "委託 order 123";
            var crypter = new AESCrypter(Encoding.UTF8, "YOUR_API_KEY", "MC12");
            string sealedText = crypter.EncryptToByteAndToBase64String(Encoding.UTF8, text);

            Assert.Equal(text, crypter.FromBase64AndDecryptToString(Encoding.UTF8, sealedText));
            Assert.Equal(text, AESCryptography.Decrypt(Encoding.UTF8, sealedText, "MC12", out string err));
            Assert.Equal("", err);
            // Encryption is repeatable for the same text and key strings, so the static Encrypt
            // reproduces the crypter's output exactly.
            Assert.Equal(sealedText, AESCryptography.Encrypt(Encoding.UTF8, text, "MC12", out err));

            Assert.Equal("", AESCryptography.Decrypt(Encoding.UTF8, sealedText, "other", out err));
            Assert.StartsWith("AESCryptography DecryptFailed:", err);
        }
    }
}
