/*
 * Selects a signing certificate and makes PKCS7 signatures through SecuCompSigner, behind the
 * DefaultDigSgnCreater overrides. CreateSigner must run before Sign, because it stores the user id
 * that Sign reuses, and on success it caches the serial number and subject that the properties
 * return. Both calls set _lastErr on every path: cleared on success, otherwise "code:message" or
 * the exception text, so LastErr reflects only the latest call. getSerialStr turns a signature and
 * the Signer's certificate subject into a JSON string.
 */
using System;
using System.Linq;
using System.Text;
using SecuComp;
using SecuComp.Model;
using SecuComp.Enums;

using Core.BaseBroker;
using System.IO;


namespace BraroNor
{
public class BraroNorCreater : DefaultDigSgnCreater
{
    Signer Signer_ = new Signer(new string[] { });
    public const string SECUCOMP_ORG_ID = "22955774";
    public const string SECUCOMP_ORG_NAME = "ENTRUST";
    public string UserID { get; private set; }

    /// <summary>
    /// Built once per instance with the fixed organisation id and name, and shared by CreateSigner
    /// and Sign.
    /// </summary>
    SecuCompSigner SecuSigner { get; } = new SecuCompSigner(SECUCOMP_ORG_ID, SECUCOMP_ORG_NAME);

    string _sn = "";
    string _subject = "";
    string _lastErr = "";

    public override bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg)
    {
        msg = string.Empty;
        UserID = userid;

        try
        {
            // The user id is passed as both identifying arguments.
            SecuComp.Model.ISecuComp_SelectSignerExResult result = SecuSigner.SelectCert(userid, userid, (int)WorkModeEnum.SelectFromAll);
            // Only the exact string "0" counts as success; any other code, including empty, takes
            // the failure branch.
            if (result.ErrCode == "0")
            {
                // _sn and _subject change only on success, so a failed call leaves the previous
                // certificate's values in place.
                _sn = result.SerialNumber;
                _subject = result.Subject;
                _lastErr = "";
                return true;
            }
            else
            {
                msg = result.ErrCode + ":" + result.ErrMsg;
                _lastErr = msg;
                return false;
            }
        }
        catch (Exception e1)
        {
            msg = e1.Message;
            _lastErr = e1.Message;
            return false;
        }
    }

    /// <summary>
    /// Returns an empty string on any failure, so callers must check LastErr to tell why. Relies on
    /// UserID from an earlier CreateSigner call.
    /// </summary>
    public override string Sign(string original)
    {
        SecuComp.Model.ISecuComp_SignPKCSResult result;
        try
        {
            result = SecuSigner.SignPKCS7(UserID, UserID, original, (int)WorkModeEnum.SelectFromAll);
            if(result.ErrCode == "0"){
                
                string ss = result.Signature;
                _lastErr = "";
                return ss;
            }else{
                string msg = result.ErrCode + ":" + result.ErrMsg;
                _lastErr = msg;
                return string.Empty;
            }
        }
        catch (Exception e1)
        {
            _lastErr = e1.Message;
            return string.Empty;
        }
    }

    public override string SignerSerialNumber
    {
        get { return _sn; }
    }

    public override string SignerSubject
    {
        get { return _subject; }
    }

    public override string LastErr
    {
        get { return _lastErr; }
    }

    public override Signer Signer
    {
        get { return Signer_; }
    }

    /// <summary>
    /// Subject and signature are URL-encoded before JSON serialization, and ip and source are
    /// written as the literal texts "{ip}" and "{source}". The serializer writes UTF-8 bytes to the
    /// memory stream, which are decoded back into the returned string.
    /// </summary>
    string getSerialStr(string signStr)
	{
        SignContent sc = new SignContent();
        System.IO.MemoryStream ms = new System.IO.MemoryStream();
        sc.subject = System.Web.HttpUtility.UrlEncode (Signer_.Certificate.Subject.ToString());
        sc.signature =System.Web.HttpUtility.UrlEncode(signStr);
        sc.ip = "{ip}";
        sc.source = "{source}";
        System.Runtime.Serialization.Json.DataContractJsonSerializer s = new System.Runtime.Serialization.Json.DataContractJsonSerializer (typeof(SignContent));
        s.WriteObject (ms, sc);
        string str_JSON = Encoding.UTF8.GetString (ms.ToArray ());

        return str_JSON;
    }
    #region 签名报文字符串
    [System.Runtime.Serialization.DataContractAttribute]
    private class SignStr {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string jsonrpc { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string id { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string Method { get; set; }
        /// <summary>
        /// "params" is a C# keyword, so the property gets another name and the attribute restores
        /// the JSON member name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "params")]
        public SignContent Params { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute]
    private class SignContent {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string subject { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string signature { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string ip { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string source { get; set; }
    }
    #endregion
}
}
