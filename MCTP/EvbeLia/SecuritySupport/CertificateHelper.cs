//Pkg : EvbeLia.SecuritySupport

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;

namespace EvbeLia.SecuritySupport
{
    public static class CertificateHelper
    {
        /// <summary>
        /// 找尋憑證。
        /// </summary>
        public static IList<X509Certificate2> LoadCertificates(params string[] options)
        {
            // With no options, nothing is filtered and every certificate in the current user's
            // personal store is returned.
            options = options ?? new string[] { };
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            try
            {
                var matchCerts = store.Certificates;
                var findType = X509FindType.FindBySubjectName;
                bool validOnly = false; //驗證時間及吊銷使否有效不必過濾，我們自己多迴圈處理
                // Each option narrows the previous result by a subject-name substring match, so a
                // certificate must match every trimmed option.
                foreach (var item in options)
                    matchCerts = matchCerts.Find(findType, item.Trim(), validOnly);

                // The list is built before finally closes the store.
                return matchCerts.Cast<X509Certificate2>().ToList();
            }
            finally
            {
                if (store != null) store.Close();
            }
        }

        /// <summary>
        /// 找尋憑證。
        /// </summary>
        public static IList<X509Certificate2> LoadValidCertificates(DateTime validDate, params string[] options)
        {
            var certs = LoadCertificates(options);

            // Keeps certificates whose validity window contains validDate, newest NotBefore first,
            // so the first element is the most recently started valid certificate.
            return certs.Where(c => CheckValidCertificate(validDate, c))
                        .OrderByDescending(c => c.NotBefore).ToList();
        }

        /// <summary>
        /// 使用 certificate 簽署明文，以 Base64 格式回傳
        /// </summary>
        public static string PKCS7_Sign(X509Certificate2 cert, string plaintext, Encoding encoding = null)
        {
            // The default is UTF-16 (Encoding.Unicode), so a verifier must rebuild the same bytes
            // from the text to check the signature.
            encoding = encoding ?? Encoding.Unicode;

            byte[] plain = encoding.GetBytes(plaintext);
            var sign = PKCS7_Sign(cert, plain);
            string result = Convert.ToBase64String(sign);

            return result;
        }

        /// <summary>
        /// 使用 certificate 簽署明文，回傳 byte[]
        /// </summary>
        private static byte[] PKCS7_Sign(X509Certificate2 cert, byte[] plain)
        {
            var cInfo = new ContentInfo(plain);
            // Passing false makes the signature attached, so the plaintext is embedded in the
            // encoded output.
            var sCms = new SignedCms(cInfo, false);
            // The signer is identified by issuer and serial number, and ComputeSignature throws if
            // the certificate's private key is not usable.
            var cSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert) { IncludeOption = X509IncludeOption.EndCertOnly };  // 僅包含終端
            sCms.ComputeSignature(cSigner);

            // Encode returns the DER-encoded PKCS#7 SignedData, which the public overload turns
            // into Base64.
            var result = sCms.Encode();

            return result;
        }

        /// <summary>
        /// 驗證證書是否仍處於有效區間
        /// </summary>
        public static bool CheckValidCertificate(DateTime time, X509Certificate2 cert)
        {
            // Both bounds are inclusive, and NotBefore and NotAfter are in local time, so time
            // should be local time too.
            return (cert.NotBefore <= time && time <= cert.NotAfter);
        }
    }
}
