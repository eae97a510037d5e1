/*
 * Defines the order signing contract and a default implementation that finds a certificate through
 * Signer by subject name and makes PKCS7 signatures with CertificateHelper. Failures are not
 * thrown: CreateSigner reports through its return value and message, Sign returns an empty string,
 * and the last error is kept in LastErr.
 */
using System;
using EvbeLia.SecuritySupport;
using SecuComp;

namespace Core.BaseBroker
{
    /// <summary>
    /// 下單簽章器
    /// </summary>
    public abstract class DigSgnCreater
    {
        public abstract bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg);
        public abstract string Sign(string original);
        public abstract string SignerSerialNumber { get; }
        public abstract string SignerSubject { get; }
        public abstract string LastErr { get; }
        public abstract Signer Signer { get; }
    }

    /// <summary>
    /// 以使用者憑證存放區中主旨符合的憑證做 PKCS7 簽章
    /// </summary>
    public class DefaultDigSgnCreater : DigSgnCreater
    {
        private Signer _signer;
        private string _lastErr = "";

        public override Signer Signer => _signer;
        public override string SignerSerialNumber => _signer?.Certificate?.SerialNumber ?? "";
        public override string SignerSubject => _signer?.Certificate?.Subject ?? "";
        public override string LastErr => _lastErr;

        public override bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg)
        {
            // The subject name is preferred, and the user ID is used only when the subject name is
            // null or empty; the error text joins both.
            _signer = new Signer(new[] { string.IsNullOrEmpty(subjectName) ? userid : subjectName });
            msg = _signer.Certificate == null ? $"找不到憑證: {subjectName}{userid}" : "";
            _lastErr = msg;
            return _signer.Certificate != null;
        }

        public override string Sign(string original)
        {
            try
            {
                // LastErr is cleared before each attempt, so it reflects only the latest Sign
                // call.
                _lastErr = "";
                return CertificateHelper.PKCS7_Sign(_signer.Certificate, original);
            }
            catch (Exception e)
            {
                // Any exception ends here with an empty result, including the one raised when
                // CreateSigner was never called and _signer is null.
                _lastErr = e.Message;
                return string.Empty;
            }
        }
    }
}
