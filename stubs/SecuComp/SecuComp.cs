// Stand-in for the SecuComp signing library (SecuComp, SecuComp.Model, SecuComp.Enums) that the
// TallaLio login and BraroNorCreater call. It selects a certificate from the current user's
// certificate store by the user ID in its subject and signs PKCS#7 with it; without such a
// certificate every call fails with a non-zero ErrCode.
using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SecuComp.Model;

namespace SecuComp
{
    public class SecuCompSigner
    {
        public const string ERR_NO_CERT = "5001";
        public const string ERR_SIGN = "5002";

        public string OrgID { get; }
        public string OrgName { get; }

        public SecuCompSigner(string orgID, string orgName)
        {
            OrgID = orgID;
            OrgName = orgName;
        }

        public ISecuComp_SelectSignerExResult SelectCert(string user, string key, int workMode)
        {
            var cert = new Signer(new[] { user }).Certificate;
            if (cert == null)
                return new Result { ErrCode = ERR_NO_CERT, ErrMsg = $"找不到使用者 {user} 的憑證" };
            return new Result { ErrCode = "0", SerialNumber = cert.SerialNumber, Subject = cert.Subject };
        }

        public ISecuComp_SignPKCSResult SignPKCS7(string user, string key, string plain, int workMode)
        {
            var cert = new Signer(new[] { user }).Certificate;
            if (cert == null)
                return new Result { ErrCode = ERR_NO_CERT, ErrMsg = $"找不到使用者 {user} 的憑證" };
            try
            {
                return new Result { ErrCode = "0", Subject = cert.Subject, Signature = Signer.SignPKCS7(cert, plain) };
            }
            catch (Exception e)
            {
                return new Result { ErrCode = ERR_SIGN, ErrMsg = e.Message, Subject = cert.Subject };
            }
        }

        private class Result : ISecuComp_SelectSignerExResult, ISecuComp_SignPKCSResult
        {
            public string ErrCode { get; set; }
            public string ErrMsg { get; set; } = "";
            public string SerialNumber { get; set; } = "";
            public string Subject { get; set; } = "";
            public string Signature { get; set; } = "";
        }
    }

    /// <summary>
    /// The newest valid certificate with a private key in the current user's store whose subject
    /// holds every given fragment; null when there is none.
    /// </summary>
    public class Signer
    {
        public X509Certificate2 Certificate { get; }

        public Signer(string[] options)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var certs = store.Certificates;
                foreach (var item in options ?? new string[0])
                    certs = certs.Find(X509FindType.FindBySubjectName, item.Trim(), false);
                Certificate = certs.Cast<X509Certificate2>()
                    .Where(c => c.HasPrivateKey && c.NotBefore <= DateTime.Now && DateTime.Now <= c.NotAfter)
                    .OrderByDescending(c => c.NotBefore).FirstOrDefault();
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Attached PKCS#7 signature of the UTF-16 text, in Base64.
        /// </summary>
        public static string SignPKCS7(X509Certificate2 cert, string plain)
        {
            var cms = new SignedCms(new ContentInfo(Encoding.Unicode.GetBytes(plain)), false);
            cms.ComputeSignature(new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert) { IncludeOption = X509IncludeOption.EndCertOnly });
            return Convert.ToBase64String(cms.Encode());
        }
    }
}

namespace SecuComp.Model
{
    public interface ISecuComp_SelectSignerExResult
    {
        string ErrCode { get; }
        string ErrMsg { get; }
        string SerialNumber { get; }
        string Subject { get; }
    }

    public interface ISecuComp_SignPKCSResult
    {
        string ErrCode { get; }
        string ErrMsg { get; }
        string Signature { get; }
        string Subject { get; }
    }
}

namespace SecuComp.Enums
{
    public enum WorkModeEnum
    {
        SelectFromAll = 0,
    }
}
