/*
 * An abstract broker login base that gathers OEM defaults and local component versions when it is
 * constructed. It then talks to a strategy service and stores broker, data-feed and strategy
 * settings under HKEY_CURRENT_USER. Every registry method builds its key path from the OEMDefData
 * captured in the constructor. Strategy requests send a comma-separated command string that is
 * XOR-encrypted and Base64-encoded behind a fixed prefix, and replies are decoded the same way.
 * CreateOEMLoginInfo turns a split server reply into an OEMLoginInfo. Its ComponentInfo entries
 * compare the remote and local versions to choose an update policy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Core.PELRATOR;
using ExtLib.Enum;
using ExtLib.TypeExt;
using IniTool;
using EvbeLia.JsonSupport;
using Microsoft.Win32;
using WebUrl35;

namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// Subclasses supply the OEM defaults, the data-feed AES key and the account login itself. The
    /// remaining members are overridable defaults built on those three.
    /// </summary>
    public abstract class ABrokerLogin
        : IBrokerLogin
    {
        /// <summary>
        /// 取得OEM定義資料
        /// </summary>
        protected abstract OEMDefaultData GenOEMDefaultData();

        /// <summary>
        /// This is assigned once in the constructor, before the version lookups, and every registry
        /// method reads its paths from it. A null value would make GetComponentVersion throw from
        /// the constructor.
        /// </summary>
        public OEMDefaultData OEMDefData
        {
            get;
            private set;
        }

        /// <summary>
        /// This holds the ProductVersion of the local component file, or an empty string when the
        /// file is missing. CreateOEMLoginInfo passes it to ComponentInfo as the local version.
        /// </summary>
        public string MCVersion
        {
            get;
            private set;
        }

        public string BKVersion
        {
            get;
            private set;
        }

        public string DFVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// The host name of the strategy service, used unless a subclass overrides _StrategyDomain.
        /// </summary>
        private static string _FENVIVIA_DOMAIN = "www.drm-service.example";
        protected virtual string _StrategyDomain { get; } = _FENVIVIA_DOMAIN;

        /// <summary>
        /// The URL is rebuilt on every read, so overriding _StrategyDomain alone is enough to
        /// redirect both GetOEMStrategy and the background login call.
        /// </summary>
        protected virtual string _StrategyUrl
        {
            get
            {
                return "https://" + _StrategyDomain + "/DRMManager/http/DRMExecute.aspx";
            }
        }

        /// <summary>
        /// This is the XOR key for Encrypt and Decrypt. SaveStrategyForMC reads this static field
        /// directly, so an override of _FenviviaKey does not affect it.
        /// </summary>
        private static string _FENVIVIA_KEY = "XOR_KEY_PLACEHOLDER";
        protected virtual string _FenviviaKey { get;  } = _FENVIVIA_KEY;

        /// <summary>
        /// This is the password that AESEncrypt hashes with MD5 into the key used for the data-feed
        /// account and password.
        /// </summary>
        protected abstract string _DataFeedsAESKey { get;  }

        /// <summary>
        /// GenOEMDefaultData is called from the base constructor. A subclass's field initializers
        /// have already run at that point, but its constructor body has not, so the override must
        /// not depend on state set there.
        /// </summary>
        public ABrokerLogin()
        {
            OEMDefData = GenOEMDefaultData();
            MCVersion = GetComponentVersion(OEMComponent.MC, OEMDefData);
            BKVersion = GetComponentVersion(OEMComponent.BK, OEMDefData);
            DFVersion = GetComponentVersion(OEMComponent.DF, OEMDefData);
        }

        #region Public

        public abstract OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null);

        /// <summary>
        /// This returns an empty string on any failure: missing info, an unsuccessful HTTP
        /// response, or a reply that does not start with the success marker. A reply that is not
        /// valid Base64 makes Decrypt throw, and that exception is not caught here.
        /// </summary>
        public virtual string GetOEMStrategy(OEMLoginInfo info)
        {
            if (info == null || info.HasInfo != true)
                return string.Empty;

            var acct = info.MCUser;

            string url = this._StrategyUrl;
            string aeksKey = _FenviviaKey;
            // The TS command string carries only the MC user name. It is XOR-encrypted with the
            // key and Base64-encoded, then posted as the Username form field behind the "robot1@"
            // prefix.
            string loginInfo = $"ctype=TS,regname={acct}";
            loginInfo = Encrypt(aeksKey, loginInfo);
            HttpAgent agent = new HttpAgent(url, 100);
            agent.WithData("Username", $"robot1@" + loginInfo);
            agent.ExecPost();
            if (!agent.IsResponseSuccess)
                return string.Empty;

            string res = agent.ResponseContent;
            string respContent = Decrypt(aeksKey, res);
            // The decrypted reply must begin with "success" and a tab. Everything after the first
            // tab is returned, so "success\tABC" yields "ABC" and any further tabs are kept in the
            // result.
            if (respContent.StartsWith("success\t") == false)
                return string.Empty;

            var contentIndex = respContent.IndexOf('\t');
            var content = respContent.Substring(contentIndex + 1);
            return content;
        }

        /// <summary>
        /// The SA login notice is sent on a background thread so the caller is not blocked. Because
        /// the thread is a background thread, it does not keep the process alive.
        /// </summary>
        public virtual void OnSchoolModeLogin(OEMLoginInfo info)
        {
            Thread thr = new Thread(Thread_OnSchoolModeLogin);
            thr.IsBackground = true;
            thr.Start(info);
        }

        /// <summary>
        /// This posts the broker account and MC user as an SA command, in the same encrypted form
        /// as GetOEMStrategy. The response is never read.
        /// </summary>
        private void Thread_OnSchoolModeLogin(object obj)
        {
            var info = (OEMLoginInfo)obj;
            string url = this._StrategyUrl;
            string aeksKey = _FenviviaKey;
            string loginInfo = $"ctype=SA,uid={info.BrokerAcct},regname={info.MCUser}";
            loginInfo = Encrypt(aeksKey, loginInfo);
            HttpAgent agent = new HttpAgent(url, 100);
            agent.WithData("Username", "robot1@" + loginInfo);
            agent.ExecPost();
        }
        #endregion

        #region 振興部份：期貨模組、證券模組
        /// <summary>
        /// 令兩個模組的主機及連線帳號失效
        /// </summary>
        public virtual void ResetParts()
        {
            // This writes "0" for both modules. It does not touch the saved connection parameters.
            SetFutureParts(false);
            SetStockParts(false);
        }

        /// <summary>
        /// 期貨模組啟用/停用
        /// </summary>
        /// <param name="isEnable">true啟用或false停用</param>
        public virtual void SetFutureParts(bool isEnable)
        {
            SetParts(ETradeModule.Future, isEnable);
        }

        /// <summary>
        /// 證券模組啟用/停用
        /// </summary>
        /// <param name="isEnable">true啟用或false停用</param>
        public virtual void SetStockParts(bool isEnable)
        {
            SetParts(ETradeModule.Stock, isEnable);
        }

        /// <summary>
        /// The module enum name, such as Future or Stock, becomes the value name under the
        /// RegTradingServer key, holding the string "1" or "0". CreateSubKey opens the key,
        /// creating it if it is missing.
        /// </summary>
        private void SetParts(ETradeModule module, bool isEnable)
        {
            OEMDefaultData defa = OEMDefData;
            string regPath = defa.RegTradingServer;
            using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(regPath))
            {
                reg.SetValue(module.ToString(), isEnable ? "1" : "0");
            }
        }

        #endregion

        #region 振興部份：期貨模組券商連線資訊
        /// <summary>
        /// 設定要連到此券商的期貨帳號及主機
        /// </summary>
        /// <param name="bkAcct">手機登入帳號</param>
        /// <param name="bkPwd">手機登入密碼</param>
        /// <param name="host">期貨的行情主機</param>
        /// <param name="param1">參數1，因券商不同而異</param>
        /// <param name="param2">參數2，因券商不同而異</param>
        public virtual void SaveFutureBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "")
        {
            SaveBrokerConnectParam(ETradeModule.Future, bkAcct, bkPwd, host, param1, param2);
        }

        /// <summary>
        /// 設定要連到此券商的期貨帳號及主機; 測試時使用，若 "OEMForTest.ini" 檔案存在的話，會讀值做更改
        /// </summary>
        /// <param name="defAcct">預設登入帳號</param>
        /// <param name="defPwd">預設登入密碼</param>
        /// <param name="defHost">預設的期貨主機</param>
        /// <param name="defP1">預設參數1，因券商不同而異</param>
        /// <param name="defP2">預設參數2，因券商不同而異</param>
        public virtual void SaveFutureBrokerConnectParamForTest(string defAcct, string defPwd, string defHost, string defP1 = "", string defP2 = "")
        {
            // Values from the matching section of OEMForTest.ini override the defaults. A missing
            // file leaves the defaults in place, but any other read error propagates to the
            // caller.
            try
            {
                IniReader reader = new IniReader();
                reader.Load("OEMForTest.ini");
                IniSection targetSec = reader.Content.FirstOrDefault(i => i.Name == "Future");
                if (targetSec != null)
                {
                    // A null GetValue result keeps the caller's default, so only keys present in
                    // the section replace values.
                    defAcct = targetSec.GetValue("Acct") ?? defAcct;
                    defPwd = targetSec.GetValue("Pwd") ?? defPwd;
                    defHost = targetSec.GetValue("Host") ?? defHost;
                    defP1 = targetSec.GetValue("Param1") ?? defP1;
                    defP2 = targetSec.GetValue("Param2") ?? defP2;
                }
            }
            catch (FileNotFoundException) { }
            SaveFutureBrokerConnectParam(defAcct, defPwd, defHost, defP1, defP2);
        }

        /// <summary>
        /// 設定要連到此券商的證券帳號及主機
        /// </summary>
        /// <param name="bkAcct">手機登入帳號</param>
        /// <param name="bkPwd">手機登入密碼</param>
        /// <param name="host">證券的行情主機</param>
        /// <param name="param1">參數1，因券商不同而異</param>
        /// <param name="param2">參數2，因券商不同而異</param>
        public virtual void SaveStockBrokerConnectParam(string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "")
        {
            SaveBrokerConnectParam(ETradeModule.Stock, bkAcct, bkPwd, host, param1, param2);
        }

        /// <summary>
        /// 設定要連到此券商的證券帳號及主機; 測試時使用，若 "OEMForTest.ini" 檔案存在的話，會讀值做更改
        /// </summary>
        /// <param name="defAcct">預設登入帳號</param>
        /// <param name="defPwd">預設登入密碼</param>
        /// <param name="defHost">預設的證券主機</param>
        /// <param name="defP1">預設參數1，因券商不同而異</param>
        /// <param name="defP2">預設參數2，因券商不同而異</param>
        public virtual void SaveStockBrokerConnectParamForTest(string defAcct, string defPwd, string defHost, string defP1 = "", string defP2 = "")
        {
            try
            {
                IniReader reader = new IniReader();
                reader.Load("OEMForTest.ini");
                IniSection targetSec = reader.Content.FirstOrDefault(i => i.Name == "Stock");
                if (targetSec != null)
                {
                    defAcct = targetSec.GetValue("Acct") ?? defAcct;
                    defPwd = targetSec.GetValue("Pwd") ?? defPwd;
                    defHost = targetSec.GetValue("Host") ?? defHost;
                    defP1 = targetSec.GetValue("Param1") ?? defP1;
                    defP2 = targetSec.GetValue("Param2") ?? defP2;
                }
            }
            catch (FileNotFoundException) { }
            SaveStockBrokerConnectParam(defAcct, defPwd, defHost, defP1, defP2);
        }

        /// <summary>
        /// The connection list is stored as JSON in the "Connect" value of a subkey named after the
        /// module. Only the first entry survives: it is updated and written back as a one-element
        /// list.
        /// </summary>
        private void SaveBrokerConnectParam(ETradeModule module, string bkAcct, string bkPwd, string host, string param1 = "", string param2 = "")
        {
            OEMDefaultData defa = OEMDefData;
            string regPath = defa.RegTradingServer;

            using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(regPath))
            {
                RegistryKey cmdc = reg.CreateSubKey(module.ToString());

                if (cmdc != null)
                {
                    //原OEM的連線連線
                    string origString = cmdc.GetValue("Connect") as string;

                    // A missing, malformed or null JSON value becomes an empty list, so a corrupt
                    // entry is replaced rather than stopping the save.
                    List<BrokerConnectParam> allList;
                    try
                    {
                        allList = JsonHelper.Deserialize<List<BrokerConnectParam>>(origString);
                        if (allList == null)
                            allList = new List<BrokerConnectParam>();
                    }
                    catch (Exception)
                    {
                        allList = new List<BrokerConnectParam>();
                    }

                    //將賬號內 '-' 後字串撇除
                    int slashPos = bkAcct.IndexOf('-');
                    if (slashPos > -1)
                        bkAcct = bkAcct.Substring(0, slashPos);

                    //BrokerNameAttr : [System.ComponentModel.Description] Kway實作的類別議
                    var brokerType = (module == ETradeModule.Stock) ? defa.StockBrokerType : defa.FutureBrokerType;
                    // The existing first entry is reused, so fields not set below, such as
                    // TimeJobs, keep their stored values.
                    BrokerConnectParam brokerParam = allList.FirstOrDefault() ?? new BrokerConnectParam();

                    brokerParam.Enable = true;
                    brokerParam.Broker = brokerType.Name;
                    brokerParam.Host = host;
                    brokerParam.Param1 = param1;
                    brokerParam.Param2 = param2;
                    // BrokerName comes from the DescriptionAttribute on the broker type. It is an
                    // empty string when the attribute is absent.
                    brokerParam.BrokerName = brokerType.GetAttribute<DescriptionAttribute>(false)?.Description ?? "";
                    brokerParam.ID = bkAcct;
                    brokerParam.Password = bkPwd;

                    string newString = JsonHelper.Serialize(new List<BrokerConnectParam> { brokerParam });
                    cmdc.SetValue("Connect", newString);
                }
            }
        }
        #endregion

        #region 振興部份：報價模組
        /// <summary>
        /// The data-feed key must already exist, because OpenSubKey returns null for a missing key.
        /// The resulting exception, like any other failure here, is swallowed and nothing is
        /// written.
        /// </summary>
        public virtual void SaveLoginInfoForDF(OEMLoginInfo info)
        {
            string acct = info.QTName;
            string pwd = info.QTPwd;

            OEMDefaultData defa = OEMDefData;
            string aesKey = _DataFeedsAESKey;
            string regPath = defa.RegRoot + "\\DataFeeds\\FENVIVIA";

            try
            {
                // Encoding.Default is the system ANSI code page on .NET Framework, so the stored
                // bytes depend on the machine's locale.
                byte[] byteAcct = Encoding.Default.GetBytes(acct);
                byte[] byteAcctPwd = Encoding.Default.GetBytes(pwd);

                using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(regPath, true))
                {
                    // BrokerUserID is stored as plain text, while Account and Password are stored
                    // as AES-encrypted binary values.
                    reg.SetValue("BrokerUserID", info.BrokerAcct);

                    reg.SetValue("Account", AESEncrypt(byteAcct, aesKey), RegistryValueKind.Binary);
                    reg.SetValue("Password", AESEncrypt(byteAcctPwd, aesKey), RegistryValueKind.Binary);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 振興部份：MC策略下載
        /// <summary>
        /// This stores the strategy text next to the C: volume serial number, which is
        /// XOR-encrypted and Base64-encoded. Registry errors and a missing key write nothing.
        /// </summary>
        public virtual void SaveStrategyForMC(string strategy)
        {
            OEMDefaultData defa = OEMDefData;
            string aek_1_1 = _FENVIVIA_KEY;
            string regPath = defa.RegTradingServer;
            // The volume serial lookup runs outside the try block, so a WMI failure propagates to
            // the caller.
            var cdsStrategy = Encrypt(aek_1_1, GetVolumeSerialNumber());

            try
            {
                using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(regPath, true))
                {
                    if (reg != null)
                    {
                        reg.SetValue("strategyNumber", cdsStrategy);
                        reg.SetValue("strategyProfile", strategy);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This queries WMI for the Win32_LogicalDisk instance whose DeviceID is "C:" and returns
        /// its VolumeSerialNumber, trimmed.
        /// </summary>
        private static string GetVolumeSerialNumber()
        {
            var dName = "Win32_LogicalDisk";
            var driver = "C:";
            var disk = new System.Management.ManagementObject(dName + @".DeviceID=""" + driver + @"""");

            return disk.GetPropertyValue("VolumeSerialNumber").ToString().Trim();
        }
        #endregion

        #region 振興部份：MC元件版本檢測

        /// <summary>
        /// This reads the ProductVersion of a component file under compDef.MCPath. A missing file
        /// or an unknown component returns an empty string.
        /// </summary>
        private static string GetComponentVersion(OEMComponent comp, OEMDefaultData compDef)
        {
            string fileName, filePath;
            string PATH = compDef.MCPath;
            switch (comp)
            {
                case OEMComponent.MC:
                    fileName = compDef.MCFileName;
                    // The paths are joined by plain concatenation, so MCPath must end with a path
                    // separator.
                    filePath = PATH + fileName;
                    break;

                case OEMComponent.BK:
                    fileName = compDef.BKFileName;
                    filePath = PATH + fileName;
                    break;

                case OEMComponent.DF:
                    fileName = compDef.DFFileName;
                    // The DF file sits two folders deeper, under Datafeeds\KWAYV2, than the MC and
                    // BK files.
                    filePath = PATH + @"Datafeeds\KWAYV2\" + fileName;
                    break;

                default:
                    return "";
            }

            try
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(filePath);

                return versionInfo.ProductVersion;
            }
            catch (FileNotFoundException)
            {
                // NOP
            }

            return "";
        }
        #endregion

        #region code from OEM

        /// <summary>
        /// This takes the UTF-8 bytes, XORs them with the repeating key and encodes the result as
        /// Base64. Decrypt reverses these steps.
        /// </summary>
        protected static string Encrypt(string key, string plainText)
        {
            byte[] byteKey = Encoding.UTF8.GetBytes(key);
            byte[] byteLogin = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(XorEncrypt(byteKey, byteLogin));
        }

        protected static string Decrypt(string key, string cipherText)
        {
            byte[] byteKey = Encoding.UTF8.GetBytes(key);
            // Base64 '+' characters can arrive as spaces or "%20" after URL form handling, so both
            // are mapped back to '+' before decoding.
            byte[] byteLogin = Convert.FromBase64String(cipherText.Replace(" ", "+").Replace("%20", "+"));
            byte[] resultByteLogin = XorDecrypt(byteKey, byteLogin);
            string strLogin = Encoding.UTF8.GetString(resultByteLogin);
            return strLogin;
        }


        /// <summary>
        /// The data array must have at least two elements, and data[1] must contain '@', or the
        /// indexing below throws. data[0] is ignored, and entries from index 2 onward are searched
        /// by prefix.
        /// </summary>
        protected OEMLoginInfo CreateOEMLoginInfo(string bkAcct, string bkPwd, string[] data)
        {
            // The text before '@' becomes the quote account and the text after it becomes the
            // licence string. Any further '@' segments are ignored.
            string[] accountInfo = data[1].Split('@');
            string qtAccount = accountInfo[0];
            string licensed = accountInfo[1];
            string mcUser = licensed;

            var versions = data.Skip(2).ToArray();

            ComponentInfo mc = new ComponentInfo(versions.FirstOrDefault(o => o.StartsWith("MC,")), MCVersion);
            ComponentInfo bk = new ComponentInfo(versions.FirstOrDefault(o => o.StartsWith("BK,")), BKVersion);
            ComponentInfo df = new ComponentInfo(versions.FirstOrDefault(o => o.StartsWith("DF,")), DFVersion);

            bool needChangePwd = false;
            string changePwdToken = string.Empty;

            // The entry "changePwdAlert=Y,tok" sets NeedChangePwd to true with token "tok". A
            // value other than Y, or a Y with no token, leaves the defaults in place because the
            // exception is swallowed.
            var changePwdAlert = versions.FirstOrDefault(o => o.StartsWith("changePwdAlert="));
            if (string.IsNullOrEmpty(changePwdAlert) == false)
            {
                try
                {
                    changePwdAlert = changePwdAlert.Substring("changePwdAlert=".Length);
                    var arr = changePwdAlert.Split(',');
                    if (arr[0] == "Y")
                    {
                        changePwdToken = arr[1];
                        needChangePwd = true;
                    }
                }
                catch (Exception)
                {
                    // NOP
                }
            }

            var data2 = new OEMLoginInfo
            {
                HasInfo = true,
                BrokerAcct = bkAcct,
                BrokerPwd = bkPwd,
                QTName = qtAccount,
                QTPwd = mcUser,
                MCUser = qtAccount,
                LicenceCode = licensed,
                MCComponent = mc,
                BKComponent = bk,
                DFComponent = df,
                NeedChangePwd = needChangePwd,
                ChangePwdToken = changePwdToken,
            };

            return data2;
        }

        /// <summary>
        /// 取出驗證字串內有額外的串 * 處理
        /// </summary>
        protected virtual string GetCertificateID(string account)
        {
            // A null account gives a null index, and the lifted comparison is then false, so null
            // is returned. "AB-1" returns "AB".
            int? idx = account?.IndexOf('-');
            if (idx >= 0)
            {
                return account.Substring(0, idx.Value);
            }
            else
            {
                return account;
            }
        }

        /// <summary>
        /// 對稱XOR加密
        /// key:byte[]
        /// content:byte[]
        /// return:byte[]
        /// </summary>
        /// <param name="key">byte[]</param>
        /// <param name="content">byte[]</param>
        /// <returns>byte[]</returns>
        internal static byte[] XorEncrypt(byte[] key, byte[] content)
        {
            // The key repeats over the content. With a 3-byte key, content byte 4 uses key[1]. A
            // null key or null content returns the content unchanged, and an empty key with
            // non-empty content throws DivideByZeroException.
            List<byte> tmpResult = new List<byte>();
            if (key != null && content != null)
            {
                byte tmp;
                int idx;
                for (int i = 0; i < content.Length; i += 1)
                {
                    idx = i % key.Length;
                    tmp = (byte)(content[i] ^ key[idx]);
                    tmpResult.Add(tmp);
                }

                return tmpResult.ToArray();
            }
            else
                return content;
        }

        /// <summary>
        /// 解密XOR加密內容
        /// key:byte[]
        /// content:byte[]
        /// return:byte[]
        /// </summary>
        /// <param name="key">byte[]</param>
        /// <param name="content">byte[]</param>
        /// <returns>byte[]</returns>
        internal static byte[] XorDecrypt(byte[] key, byte[] content)
        {
            // XOR with the same key twice gives back the original bytes, so decryption is the same
            // operation.
            return XorEncrypt(key, content);
        }

        /// <summary>
        /// 對稱AES128加密
        /// secretContent:原始內容
        /// pwd:密碼
        /// return:byte[]
        /// </summary>
        /// <param name="secretContent">byte[]</param>
        /// <param name="pwd">string</param>
        /// <returns>byte[]</returns>
        internal static byte[] AESEncrypt(byte[] _secretContent, string _pwd)
        {
            byte[] _SContent = _secretContent;
            byte[] _tmpPwd = Encoding.UTF8.GetBytes(_pwd);

            MD5CryptoServiceProvider p = new MD5CryptoServiceProvider();  //宣告MD5類
            // MD5 yields 16 bytes, so the cipher uses a 128-bit key. The same 16 bytes also serve
            // as the IV.
            byte[] key = p.ComputeHash(_tmpPwd);//加密密鑰

            RijndaelManaged e = new RijndaelManaged();//宣告AES類
            // RijndaelManaged defaults to a 128-bit block, CBC mode and PKCS7 padding. The output
            // is the input padded up to the next multiple of 16: 5 bytes give 16 and 16 bytes give
            // 32.
            ICryptoTransform en = e.CreateEncryptor(key, key);//獲取加密器

            return en.TransformFinalBlock(_SContent, 0, _SContent.Length);//TransformFinalBlock()
        }
        #endregion
    }

    /// <summary>
    /// One broker connection entry, serialized as JSON into the module's "Connect" registry value
    /// by SaveBrokerConnectParam.
    /// </summary>
    [DataContract]
    public class BrokerConnectParam
    {
        /// <summary>
        /// 啟用
        /// </summary>
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// broker type 名稱
        /// </summary>
        [DataMember]
        public string Broker { get; set; } = "";

        /// <summary>
        /// 券商名稱
        /// </summary>
        [DataMember]
        public string BrokerName { get; set; } = "";

        /// <summary>
        /// 主機
        /// </summary>
        [DataMember]
        public string Host { get; set; } = "";

        /// <summary>
        /// 登入ID
        /// </summary>
        [DataMember]
        public string ID { get; set; } = "";

        /// <summary>
        /// 登入密碼
        /// </summary>
        [DataMember]
        public string Password { get; set; } = "";

        /// <summary>
        /// 參數1
        /// </summary>
        private string _param1 = "";
        [DataMember]
        public string Param1
        {
            get { return _param1; }
            // A null assignment is stored as an empty string, so Param1 never returns null once it
            // has been set through the property.
            set { _param1 = value ?? ""; }
        }

        /// <summary>
        /// 參數2
        /// </summary>
        private string _param2 = "";
        [DataMember]
        public string Param2
        {
            get { return _param2; }
            set { _param2 = value ?? ""; }
        }

        /// <summary>
        /// 自動斷線時間, key: 交易時段序號, value: "AA:BB" 時分
        /// </summary>
        [DataMember]
        public SortedList<int, string> TimeJobs { get; set; } = new SortedList<int, string>();
    }

    /// <summary>
    /// This pairs a server-advertised component version, update flag and download link with the
    /// local file version. It derives the update policy from comparing the two versions.
    /// </summary>
    public class ComponentInfo
    {

        #region Propeties

        public string LocalVer { get; private set; } = "0.0.0.0";
        public string RemoteVer { get; private set; } = "0.0.0.0";
        //Component
        private OEMComponent _component = OEMComponent.Unknown;
        /// <summary>
        /// Values outside the defined OEMComponent members are stored as Unknown. Flag below does
        /// the same with Undefined.
        /// </summary>
        public OEMComponent Component
        {
            get { return _component; }
            private set
            {
                if (Enum.IsDefined(typeof(OEMComponent), value))
                    _component = value;
                else
                    _component = OEMComponent.Unknown;
            }
        }

        public string ComponentName
        {
            get { return Component.GetEnumDescription(); }
        }

        private OEMComponentFlag _oemFlag = OEMComponentFlag.Undefined;
        public OEMComponentFlag Flag
        {
            get { return _oemFlag; }
            private set
            {
                if (Enum.IsDefined(typeof(OEMComponentFlag), value))
                    _oemFlag = value;
                else
                    _oemFlag = OEMComponentFlag.Undefined;
            }
        }

        public string DownloadLink { get; private set; } = "";
        #endregion

        #region Methods

        /// <summary>
        /// 從解析字串得到
        /// </summary>
        /// <param name="formatStr">字串格式為：元件編碼(MC/BK/DF),最新版本號,更新政策,下載連結</param>
        /// <param name="local">本地版本號</param>
        internal ComponentInfo(string formatStr, string local)
        {
            ParseInfo(formatStr, local);
        }

        internal ComponentInfo(OEMComponent comp, string remote, OEMComponentFlag flag, string link, string local)
        {
            SetInfo(comp, remote, flag, link, local);
        }


        /// <summary>
        /// This returns a negative value when the local version is older than the remote one, zero
        /// when they are equal, and a positive value when the local version is newer. A missing
        /// remote version counts the local one as newer.
        /// </summary>
        public int CompareVer()
        {
            bool noRemote = string.IsNullOrEmpty(this.RemoteVer);
            bool noLocal = string.IsNullOrEmpty(this.LocalVer);

            if (noRemote && noLocal)
                return 0;
            else if (noRemote)
                return 1;
            else if (noLocal)
                return -1;

            string[] remoteVer = this.RemoteVer.Split('.');
            string[] localVer = this.LocalVer.Split('.');

            int result = 0;
            for (int i = 0; i < remoteVer.Length && i < localVer.Length; ++i)
            {
                result = int.Parse(localVer[i].Trim()).CompareTo(int.Parse(remoteVer[i].Trim()));

                if (result != 0)
                    break;
            }

            return result;
        }
        /// <summary>
        /// 從解析字串得到
        /// </summary>
        /// <param name="formatStr">字串格式為：元件編碼(MC/BK/DF),最新版本號,更新政策,下載連結</param>
        /// <returns>解析成功/失敗</returns>
        private bool ParseInfo(string formatStr, string local)
        {
            if (string.IsNullOrEmpty(formatStr))
                return false;

            string[] splitVals = formatStr.Split(',');
            if (splitVals.Length != 4)
                return false;

            //Component
            try
            {
                // The component name is matched case-sensitively. The flag part is parsed as an
                // integer and cast, and the Flag setter maps undefined numbers to Undefined.
                var comp = (OEMComponent)Enum.Parse(typeof(OEMComponent), splitVals[0].Trim(), false);

                //NewestVer
                var remote = splitVals[1];

                //Flag
                var oemComponentFlag = (OEMComponentFlag)Int32.Parse(splitVals[2].Trim());

                //DownloadLink
                var link = splitVals[3];

                SetInfo(comp, remote, oemComponentFlag, link, local);

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        private void SetInfo(OEMComponent comp, string remote, OEMComponentFlag flag, string link, string local)
        {
            Component = comp;
            RemoteVer = remote ?? "0.0.0.0";
            LocalVer = local ?? "0.0.0.0";
            Flag = flag;
            DownloadLink = link ?? "";
        }

        /// <summary>
        /// Each flag acts only in one direction. Suggest and NeedNew act when the local version is
        /// older, NeedOld acts when it is newer, and every other case gives NoNeed.
        /// </summary>
        public OEMUpdatePolicy UpdatePolicy
        {
            get
            {
                int compare = CompareVer();

                switch (Flag)
                {
                    case OEMComponentFlag.Suggest:
                        return (compare < 0) ? OEMUpdatePolicy.Suggest : OEMUpdatePolicy.NoNeed;

                    case OEMComponentFlag.NeedNew:
                        return (compare < 0) ? OEMUpdatePolicy.Upgrade : OEMUpdatePolicy.NoNeed;

                    case OEMComponentFlag.NeedOld:
                        return (compare > 0) ? OEMUpdatePolicy.Downgrade : OEMUpdatePolicy.NoNeed;

                    default:
                        return OEMUpdatePolicy.NoNeed;
                }
            }
        }

        /// <summary>
        /// The output is the component name, local version, remote version, computed policy and
        /// link, joined with commas.
        /// </summary>
        public override string ToString()
        {
            //string format: 元件名稱,本地版本號,最新版本號,更新政策,下載連結
            return string.Format(@"{0},{1},{2},{3},{4}", ComponentName, LocalVer, RemoteVer, UpdatePolicy, DownloadLink);
        }
        #endregion

    }
}
