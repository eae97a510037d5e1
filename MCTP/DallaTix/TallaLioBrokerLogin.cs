/*
 * Signs a logon string with the account's certificate, posts encrypted credentials plus the
 * signature to the login endpoint, then decrypts the reply into an OEMLoginInfo. Every failure,
 * whether in certificate selection, signing, an exception or a non-success reply, becomes an
 * OEMLoginInfo carrying only ServerMsg. A fire-and-forget password-expiry extension and the
 * default data naming registry keys, DLLs and the broker type complete the class.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Core.BaseBroker;
using Core.BaseImplMCTP.OEM;
using FentaVio;
using SecuComp;
using WebUrl35;

namespace DallaTix
{
    public class TallaLioBrokerLogin : ABrokerLogin
    {
        #region 固定資料
        //MultiCharts專屬登入連結
        static string _LOGIN_URL = "https://mc.broker.example/DC_MCCheck/DRMCheck.aspx";
        static string _EXTEND_PASSORD_URL = "https://mc.broker.example/DC_MCCheck/DRMSet.aspx";
        static string _BROKER_WEB = "https://mc.broker.example/";

        static string _DRM_KEY = "<DRM_KEY>";

        const string _SECUCOMP_ORG_ID = "<SECUCOMP_ORG_ID>";
        const string _SECUCOMP_ORG_NAME = "ENTRUST";

        static string _REG_ROOT = @"Software\TS Support\TallaLio MultiCharts64";
        //登錄回來的資料要寫入這個註冊碼路徑中，設定APP才能取到
        static string _REG_TRDING_SERVER = @"Software\TS Support\TallaLio MultiCharts64\TraderServer\TallaLio64";
        static string _OEM_MC_TYPE = @"MC12x64";
        #endregion

        public override OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null)
        {
            var signer = new SecuCompSigner(_SECUCOMP_ORG_ID, _SECUCOMP_ORG_NAME);

            // Accounts of one lowercase letter, nine digits and an optional dash suffix are
            // uppercased, e.g. "a123456789-1" becomes "A123456789-1". Other accounts pass
            // unchanged.
            var regex = new Regex(@"^[a-z]\d{9}(-\d+)?$");

            if (regex.IsMatch(acct))
            {
                acct = acct.ToUpper();
            }
            var certID = GetCertificateID(acct);
            // Built after uppercasing, so the signed account matches the one sent as idno. The
            // timestamp is local time in 24-hour form.
            var source = $"Logon|{acct}|MC12|{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}";

            string signature = string.Empty;
            string subject = string.Empty;
            try
            {
                // The certificate must be selected before SignPKCS7. An ErrCode other than "0"
                // aborts with code and message.
                var selectResult = signer.SelectCert(certID, certID, 12);
                if (selectResult.ErrCode != "0")
                    return FailedOEMLoginInfo($"{"簽章錯誤: "}{selectResult.ErrCode}:{selectResult.ErrMsg}");

                var result = signer.SignPKCS7(certID, certID, source, 12);
                if (result.ErrCode != "0")
                    return FailedOEMLoginInfo($"{"簽章錯誤: "}{result.ErrCode}:{result.ErrMsg}");

                subject = result.Subject;
                signature = result.Signature;
            }
            catch (Exception ex)
            {
                // Exceptions from the signer are turned into a failed result instead of
                // propagating.
                return FailedOEMLoginInfo($"{"簽章錯誤: "}{ex.Message}");
            }
            var agent = new HttpAgent(_LOGIN_URL, 100);
            agent.IgnoreSSLErrors = false;
            // idno is encrypted with the fixed key alone. key and subject use the fixed key
            // followed by the account, so decryption needs the account.
            agent.WithData("idno", Encrypt(_DRM_KEY, acct));
            // The password goes out as its lowercase hex MD5, then encrypted.
            agent.WithData("key", Encrypt(_DRM_KEY + acct, MD5Hash(pwd)));
            agent.WithData("ver", _OEM_MC_TYPE);
            // The subject is URL-encoded before encryption. The signature itself is sent as
            // returned.
            agent.WithData("subject", Encrypt(_DRM_KEY + acct, HttpUtility.UrlEncode(subject)));
            agent.WithData("signdata", signature);
            agent.ExecPost();
            string errmsg = string.Empty;
            if (agent.IsResponseSuccess)
            {
                string msg = agent.ResponseContent;
                // The reply is decrypted with the account alone as key.
                string responseData = Decrypt(acct, msg);
                string[] result = null;
                try
                {
                    result = responseData.Split('|');
                }
                catch (Exception)
                {
                }
                // Success needs a first field starting with "SUCCESS" and at least two fields.
                // Otherwise the decrypted text becomes the error message. A failed HTTP response
                // leaves errmsg empty.
                if (result != null && result[0].StartsWith("SUCCESS") && result.Length >= 2)
                    return CreateOEMLoginInfo(acct, pwd, result);            
                else
                    errmsg = responseData;
            }
            return FailedOEMLoginInfo(errmsg);
        }

        /// <summary>
        /// 延長密碼期限(不理會回應結果，失敗造成使用者不適也不處理)
        /// </summary>
        /// <param name="info">OEMLoginInfo</param>
        public void ExtendPasswordExpiration(OEMLoginInfo info)
        {
            // Queued on the thread pool, so the method returns before the request is sent, and
            // info is read only when the work item runs.
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    // Comma-separated fields, encrypted as one string with the fixed key.
                    string reqContent = $"ctype=PD,ID={info.BrokerAcct},key={info.ChangePwdToken}";

                    var agent = new HttpAgent(_EXTEND_PASSORD_URL, 100) { IgnoreSSLErrors = false };
                    agent.WithData("reqdata", Encrypt(_DRM_KEY, reqContent));
                    agent.ExecPost();
                }
                catch (Exception)
                {
                }
            });
        }

        OEMLoginInfo FailedOEMLoginInfo(string rtnMsg)
        {
            // Only ServerMsg is set; all other fields keep their defaults.
            return new OEMLoginInfo() { ServerMsg = rtnMsg };
        }

        string MD5Hash(string text)
        {
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Encoding.Default makes the bytes, and so the hash of non-ASCII passwords, depend on
            // the machine's code page.
            byte[] buffer = md5.ComputeHash(Encoding.Default.GetBytes(text));

            StringBuilder sb = new StringBuilder();
            foreach (byte balance in buffer)
            {
                // Two lowercase hex digits per byte, giving 32 characters.
                sb.AppendFormat("{0:x2}", balance);
            }
            return sb.ToString();
        }

        //登錄方式相關資訊
        protected override string _DataFeedsAESKey { get; } = "<DATAFEEDS_AES_KEY>";
        protected override OEMDefaultData GenOEMDefaultData()
        {
            string regRoot = _REG_ROOT;
            //使用 Trading Server 位置
            string serverInfoReg = _REG_TRDING_SERVER;
            //下單 Broker 類別
            Type brokerType = typeof(FentaVio.FentaVio);
            //下單程式名稱
            string tradingAppName = "TallaLio MultiCharts64.exe";
            //下單程式安裝目錄在機碼位置
            string tradingAppPath = "";
            //Broker Dll 名稱
            string brokerDllName = "DallaTix.dll";
            //Broker Dll 目錄在機碼位置
            string brokerPath = "";
            //df Dll名稱
            string dataPlugInName = "Datafeed.TallaLio64V2.dll";
            // The empty path strings are passed on as they are.
            string dataPlugInPath = "";
            //網站連結位置
            string broker_Web = _BROKER_WEB;
            // Argument order must match the OEMDefaultData constructor. All values here are
            // strings except brokerType.
            return new OEMDefaultData(brokerType, regRoot, serverInfoReg, tradingAppName, tradingAppPath, brokerDllName, brokerPath, dataPlugInName, dataPlugInPath, broker_Web);

        }
    }
}
