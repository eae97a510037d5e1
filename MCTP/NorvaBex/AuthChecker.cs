/*
 * Decides whether a named trading strategy is currently licensed for a vendor's account and
 * answers with a random eight-digit code that does or doesn't contain the digit 1. Process
 * rate-limits downloads of the strategy list: it reads the data-feed account from the registry,
 * sends it XOR-encoded to a primary server and then a backup, and caches the decoded list in the
 * registry. It then always re-reads that cached list, so a failed download still validates against
 * the last saved copy. After that it parses the list into per-class records and checks the
 * signal's date window. Download failures are counted so that validation can stop after too many
 * failures or too long a failure period.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using WebUrl45;
using System.Security.Cryptography;
using System.Management;
using System.Net;

namespace NorvaBex
{
    public class AuthChecker : ACydaDorprocessor
    {
        /// <summary>
        /// Tag under which this class's WriteLog messages are grouped.
        /// </summary>
        protected override string LogChannel { get { return "AuthChecker"; } }
        const string _FENVIVIA_DOMAIN = "www.strategy-portal.example";
        const string _FENVIVIA_DOMAIN_SUB = "www2.strategy-portal.example";
        const string _FENVIVIA_KEY = "<SHARED_KEY>";
        private readonly Random _rand = new Random();
        /// <summary>
        /// Digit pool for FailedCode; 1 is absent, so a failure code never contains the digit 1.
        /// </summary>
        private readonly int[] failedInts = new int[] { 0, 2, 3, 4, 5, 6, 7, 8, 9 }; //1是成功
        /// <summary>
        /// Reset to 0 by any successful download and incremented once per failed GetOEMStrategy
        /// call; Process uses it to choose the retry interval and the give-up rule.
        /// </summary>
        private int _errorCount = 0;                                   //下載策略失敗次數                            
        private readonly object _checkLock = new object();
        private bool _firstEnter = true;
        private DateTime _lastDownloadTime;
        /// <summary>
        /// Set only when _errorCount goes from 0 to 1, so it marks the start of the current run of
        /// failures.
        /// </summary>
        private DateTime _firstErrorTime;                              //計算下載次數的開始時間
        /// <summary>
        /// Keyed by StrategyClass, which is the value Process receives as signal; rebuilt from
        /// scratch on every Process call.
        /// </summary>
        private Dictionary<string, StrategyRecord> _strategies = new Dictionary<string, StrategyRecord>();

        /// <summary>
        /// One tab-separated entry of the downloaded list, made of six comma-separated name=value
        /// fields read by position; names are ignored.
        /// </summary>
        private class StrategyRecord
        {
            public string originalString = "";
            public string RegName { get; set; }
            public string StrategyID { get; set; }
            public string StrategyCode { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public string StrategyClass { get; set; }
            public bool Valid { get; private set; }
            public string ErrMsg = string.Empty;
            /// <summary>
            /// Splits one field at '='. "a=b" gives ("a","b"), "a" gives ("a",""), and "a=b=c"
            /// gives two empty strings because it has three parts.
            /// </summary>
            private struct FieldPair
            {
                public string Name;
                public string Value;
                public FieldPair(string dataStr)
                {
                    string[] segs = dataStr.Split('=');
                    if (segs.Length == 2)
                    {
                        Name = segs[0];
                        Value = segs[1];
                        return;
                    }
                    if (segs.Length == 1)
                    {
                        Name = segs[0];
                        Value = string.Empty;
                        return;
                    }
                    Name = string.Empty;
                    Value = string.Empty;
                }
            }
            /// <summary>
            /// Any missing field (fewer than six commas-separated parts) or a date not in
            /// yyyy/MM/dd throws, and the catch marks the record invalid instead of letting the
            /// exception escape.
            /// </summary>
            public StrategyRecord(string dataStr)
            {
                originalString = dataStr;
                try
                {
                    string[] recs = dataStr.Split(',');
                    this.RegName = new FieldPair(recs[0]).Value;
                    this.StrategyID = new FieldPair(recs[1]).Value;
                    this.StrategyCode = new FieldPair(recs[2]).Value;
                    string startDate = new FieldPair(recs[3]).Value;
                    this.StartDate = DateTime.ParseExact(startDate, "yyyy/MM/dd", null);
                    string endDate = new FieldPair(recs[4]).Value;
                    this.EndDate = DateTime.ParseExact(endDate, "yyyy/MM/dd", null);
                    this.StrategyClass = new FieldPair(recs[5]).Value;
                    this.Valid = true;
                }
                catch (Exception ex)
                {
                    this.ErrMsg = ex.Message;
                    this.Valid = false;
                }
            }
        }

        /// <summary>
        /// Sets ServicePointManager.SecurityProtocol, which is process-wide, so every later
        /// ServicePointManager-based connection in the process uses these protocols, not only this
        /// class's requests.
        /// </summary>
        public AuthChecker()
        {
            WriteLog("AuthChecker建立");
            WriteLog("開啟SecurityProtocol(Ssl3,Tls,Tls11,Tls12)");
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;//加入對TLS Enfoce           
        }

        protected string StrategyUrl
        {
            get
            {
                return "https://www.strategy-portal.example/DRMManager/http/DRMExecute.aspx";
            }
        }

        protected string StrategyUrl_SUB
        {
            get
            {
                return "https://www2.strategy-portal.example/DRMManager/http/DRMExecute.aspx";
            }
        }

        /// <summary>
        /// Encrypts the account with the full broker key as password and stores it as a binary
        /// value under HKCU\SOFTWARE at the vendor's data-feed path, creating the subkey if needed.
        /// </summary>
        private void SetDataFeedsAccount(string vendor, string account)
        {
            byte[] account_data = System.Text.Encoding.UTF8.GetBytes(account);//需先編碼
            string brokername = GetDataFeedRegPath(vendor);
            string pwd = GetBrokerKey(vendor);
            RegistryKey RootKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE", true);
            RegistryKey ChildKey = RootKey.CreateSubKey(@brokername, RegistryKeyPermissionCheck.ReadWriteSubTree);
            ChildKey.SetValue("Account", this.DataFeed_AESEncrypt(account_data, pwd), RegistryValueKind.Binary);
        }

        /// <summary>
        /// Reads back the account stored by SetDataFeedsAccount; only the part of the broker key
        /// before the first comma is used as the password here.
        /// </summary>
        private String GetDataFeedsAccount(String vendor)
        {
            try
            {
                string[] segs = GetBrokerKey(vendor).Split(',');

                RegistryKey RootKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE", true);
                RegistryKey ChildKey = RootKey.CreateSubKey(GetDataFeedRegPath(vendor), RegistryKeyPermissionCheck.ReadWriteSubTree);

                // When the value is missing, the default is a string, so the byte[] cast yields
                // null and the method returns "No Data" rather than throwing.
                byte[] data = ChildKey.GetValue("Account", "", RegistryValueOptions.None) as byte[]; //帳號資訊

                if (data == null) { return "No Data"; }

                byte[] account = this.DataFeed_AESDecrypt(data, segs[0]);
                return System.Text.Encoding.Default.GetString(account, 0, account.Length);
            }
            catch (Exception ex)
            {
                WriteLog("找不到資傳帳號:msg=" + ex.Message);
                return String.Empty;
            }
        }

        /// <summary>
        /// The password's MD5 hash is 16 bytes, giving a 128-bit key, and the same bytes also serve
        /// as the IV, so a given password and plaintext always produce the same ciphertext.
        /// </summary>
        private byte[] DataFeed_AESDecrypt(byte[] byte_ciphertext, String _pwd)
        {
            byte[] items = System.Text.Encoding.UTF8.GetBytes(_pwd);//每一次進來使用者key值，都必須是產生相同的key值
            MD5CryptoServiceProvider oMD5 = new MD5CryptoServiceProvider();
            byte[] key = oMD5.ComputeHash(items);
            RijndaelManaged cryptor_original = new RijndaelManaged();
            ICryptoTransform decryptor = cryptor_original.CreateDecryptor(key, key);
            byte[] secret = decryptor.TransformFinalBlock(byte_ciphertext, 0, byte_ciphertext.Length);
            return secret;
        }

        private byte[] DataFeed_AESEncrypt(byte[] _secretContent, String _pwd)
        {
            byte[] secretContent = _secretContent;
            byte[] items = System.Text.Encoding.UTF8.GetBytes(_pwd);//每一次進來使用者key值，都必須是產生相同的key值
            MD5CryptoServiceProvider oMD5 = new MD5CryptoServiceProvider();
            byte[] key = oMD5.ComputeHash(items);
            RijndaelManaged cryptor_original = new RijndaelManaged();
            ICryptoTransform encryptor = cryptor_original.CreateEncryptor(key, key);

            byte[] data = encryptor.TransformFinalBlock(secretContent, 0, secretContent.Length);
            return data;
        }


        /// <summary>
        /// The response is Base64 text that may arrive with '+' turned into a space or "%20", so
        /// both are restored before decoding and XOR-ing with the key.
        /// </summary>
        private string Decrypt(string key, string cipherText)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] cipher = Convert.FromBase64String(cipherText.Replace(" ", "+").Replace("%20", "+"));
            byte[] plainBytes = PerformXOR(keyBytes, cipher);
            return System.Text.Encoding.UTF8.GetString(plainBytes);
        }

        private string Encrypt(string key, string plainText)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            byte[] cipher = PerformXOR(keyBytes, plainBytes);
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Repeats the key over the content: with a 3-byte key and 5-byte content, bytes 0..4 use
        /// key bytes 0,1,2,0,1. XOR is its own inverse, so this one routine serves both Encrypt and
        /// Decrypt. A null key or content returns content unchanged.
        /// </summary>
        private byte[] PerformXOR(byte[] key, byte[] content)
        {
            List<byte> data = new List<byte>();
            if (key == null || content == null)
            {
                return content;
            }
            for (int i = 0; i < content.Length; i++)
            {
                int pos = i % key.Length;
                byte val = (byte)(content[i] ^ key[pos]);
                data.Add(val);
            }
            return data.ToArray();
        }


        /// <summary>
        /// Returns the text after the first tab of a reply that decodes to "success\t...", or an
        /// empty string on any failure.
        /// </summary>
        public string GetOEMStrategy(string MCUser, bool isSchool = false)
        {
            DebugLog($"GetOEMStrategy:MCUSER={MCUser},isSchool={isSchool}");
            // Becomes true only on an HTTP 200 from the primary server, so the backup is tried
            // after an exception or a non-200 code, but not after a 200 whose body isn't a
            // success.
            bool findIPSucess = false;
            try
            {
                string requestUrl = StrategyUrl;
                string key = _FENVIVIA_KEY;
                string regdata = "ctype=" + (isSchool ? "SA" : "TS") + ",regname=" + MCUser;
                regdata = Encrypt(key, regdata);
                HttpAgent web = new HttpAgent(requestUrl, 100);
                web.AsFormUrlEncoded();
                web.WithData("Username", "robot1@" + regdata);

                web.ExecPost();

                if (web.ResponseCode == 200)
                {
                    findIPSucess = true;
                    string rspData = web.ResponseContent;
                    string notDec = Decrypt(key, rspData);
                    DebugLog("RSPCode=200,Data=" + notDec);
                    if (notDec.StartsWith("success\t"))
                    {
                        int tabpos = notDec.IndexOf('\t');
                        _errorCount = 0;
                        // Example: a decoded body "success\tR1\tR2" gives tabpos 7 and returns
                        // "R1\tR2", the tab-separated list UpdateStrategies parses.
                        return notDec.Substring(tabpos + 1);
                    }
                    WriteLog("查詢策略資料失敗，原因:" + notDec);
                }
                else
                {
                    WriteLog(string.Format("查詢策略資料失敗，原因:rspCode={0}", web.ResponseCode));
                    WriteLog("改為使用備援伺服器查詢");
                }
            }
            catch (Exception ex)
            {
                WriteLog("查詢策略資料失敗，原因:" + ex.Message);
                WriteLog("改為使用備援伺服器查詢");
            }
            if (!findIPSucess)
            {
                try
                {
                    string requestUrl = StrategyUrl_SUB;
                    string key = _FENVIVIA_KEY;
                    string regdata = "ctype=" + (isSchool ? "SA" : "TS") + ",regname=" + MCUser;
                    regdata = Encrypt(key, regdata);
                    HttpAgent web = new HttpAgent(requestUrl, 100);
                    web.AsFormUrlEncoded();
                    web.WithData("Username", "robot1@" + regdata);

                    web.ExecPost();

                    if (web.ResponseCode == 200)
                    {
                        string rspData = web.ResponseContent;
                        string notDec = Decrypt(key, rspData);
                        DebugLog("RSPCode=200,Data=" + notDec);
                        if (notDec.StartsWith("success\t"))
                        {
                            int tabpos = notDec.IndexOf('\t');
                            _errorCount = 0;
                            return notDec.Substring(tabpos + 1);
                        }
                        WriteLog("查詢策略資料失敗，原因:" + notDec);
                    }
                    else
                    {
                        WriteLog(string.Format("查詢策略資料失敗，原因:rspCode={0}", web.ResponseCode));
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("查詢策略資料失敗，原因:" + ex.Message);
                }
            }
            // Reached only when neither server produced a success reply; the failure time is
            // recorded on the first failure of a run, before the count goes up.
            if (_errorCount == 0)
            {
                _firstErrorTime = DateTime.Now;
            }
            ++_errorCount;
            return string.Empty;
        }

        /// <summary>
        /// Reads the volume serial number of drive C: through WMI's Win32_LogicalDisk class.
        /// </summary>
        private static string GetVolumeSerialNumber()
        {
            string Host = "Win32_LogicalDisk";
            string Drive = "C:";
            ManagementObject Disk = new ManagementObject(Host + ".DeviceID=\"" + Drive + "\"");
            return Disk.GetPropertyValue("VolumeSerialNumber").ToString().Trim();
        }

        /// <summary>
        /// Stores the XOR-encoded volume serial and the raw profile text under the vendor's
        /// trading-server key. OpenSubKey doesn't create the key, so nothing is written when it is
        /// absent, and write errors are logged, not thrown.
        /// </summary>
        public void SaveStrategyForMC(string vendor, string httpData)///HTTP回來的字串
        {
            string key = _FENVIVIA_KEY;
            string strategyNumber = Encrypt(key, GetVolumeSerialNumber());

            try
            {
                using (RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetTradingServerRegPath(vendor), true))
                {
                    if (reg != null)
                    {
                        reg.SetValue("strategyNumber", strategyNumber);
                        reg.SetValue("strategyProfile", httpData);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("存入策略失敗，原因:" + ex.Message);
            }
        }

        /// <summary>
        /// A missing strategyProfile value makes GetValue return null and ToString throw; the bare
        /// catch turns that into an empty string.
        /// </summary>
        private string GetStrategyForMC(string vendor)///取出登錄檔的字串
        {
            try
            {
                using (RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetTradingServerRegPath(vendor), true))
                {
                    if (reg != null)
                    {
                        return reg.GetValue("strategyProfile").ToString();//讀取本機檔
                    }
                    WriteLog("讀取策略失敗，讀不到本機檔案");
                    return string.Empty;
                }
            }
            catch
            {
                WriteLog("讀取策略失敗，讀不到本機檔案");
                return string.Empty;
            }

        }
        /// <summary>
        /// Replaces the whole table rather than merging. Invalid records are dropped, and a later
        /// record with the same StrategyClass overwrites an earlier one. An empty input yields one
        /// invalid record and so an empty table.
        /// </summary>
        private void UpdateStrategies(string rowData)
        {
            string[] records = rowData.Split('\t');
            _strategies = new Dictionary<string, StrategyRecord>();
            foreach (string strgRecord in records)
            {
                StrategyRecord rec = new StrategyRecord(strgRecord);
                if (rec.Valid)
                {
                    _strategies[rec.StrategyClass] = rec;
                }
            }
        }

        /// <summary>
        /// Computes 10^pow by repeated multiplication; pow 0 gives 1, and it is only called with
        /// 0..7, so it stays within int.
        /// </summary>
        public int PowerOf10(int pow)
        {
            int result = 1;
            for (int i = 0; i < pow; i++)
            {
                result = result * 10;
            }
            return result;
        }

        /// <summary>
        /// Builds eight random digits, with digit i weighted 10^i. Index 7 is drawn from 1..9, so
        /// the value is always eight digits long, and one randomly chosen position is forced to 1.
        /// For example, ary = {3,1,0,0,0,0,0,5} gives 50000013.
        /// </summary>
        public int SuccessCode
        {
            get
            {
                int ret = 0;
                int[] ary = new int[8];
                int randToBe1 = _rand.Next(0, 8);
                for (int i = 0; i < 8; i++)
                {
                    int val = _rand.Next(i == 7 ? 1 : 0, 10);
                    ary[i] = val;
                }
                ary[randToBe1] = 1;
                for (int i = 0; i < 8; i++)
                {
                    ret += ary[i] * PowerOf10(i);
                }
                return ret;
            }
        }

        /// <summary>
        /// Digits come only from failedInts, which has no 1. The top digit draws from indexes 1..8,
        /// so it is 2..9, never 0, and the result is always an eight-digit number with no 1 in it.
        /// </summary>
        public int FailedCode
        {
            get
            {
                int ret = 0;
                int[] ary = new int[8];
                for (int i = 0; i < 8; i++)
                {
                    int val = failedInts[_rand.Next(i == 7 ? 1 : 0, failedInts.Length)];
                    ary[i] = val;
                }
                for (int i = 0; i < 8; i++)
                {
                    ret += ary[i] * PowerOf10(i);
                }
                return ret;
            }
        }

        /// <summary>
        /// Both comparisons are strict and the dates parse to midnight. A record with EndDate 2/10
        /// therefore passes only through the end of the day before, and fails from midnight of the
        /// end date on.
        /// </summary>
        private int ReturnCodeBySignal(string signal)
        {
            if (!_strategies.ContainsKey(signal))
            {
                WriteLog("驗證策略[" + signal + "]失敗:沒有這個策略");
                return FailedCode;//失敗
            }
            StrategyRecord strg = _strategies[signal];
            if (DateTime.Now > strg.StartDate && DateTime.Now < strg.EndDate)
            {
                return SuccessCode;//成功
            }
            WriteLog("驗證策略[" + signal + "]失敗:這個策略不在有效期內");
            return FailedCode;//失敗
        }

        /// <summary>
        /// Calls to this method have no effect because its body is empty.
        /// </summary>
        public void DebugLog(string msg)
        {
        }

        /// <summary>
        /// Returns SuccessCode only when the signal's strategy exists in the cached list and is
        /// inside its date window; otherwise it returns FailedCode.
        /// </summary>
        public override int Process(string vendor, string signal)
        {
            bool isTest = false;
            bool isDownload;
            // Only the download decision and its timestamp are under the lock. Because
            // _lastDownloadTime is set here, other callers arriving right after see a fresh time
            // and skip downloading.
            lock (_checkLock)
            {
                if (_firstEnter)
                {
                    isDownload = true;
                }
                else
                {
                    // With no failures the list is refreshed every two hours; after any failure a
                    // retry is allowed every 30 seconds.
                    if ((_errorCount == 0 && (DateTime.Now - _lastDownloadTime).TotalHours >= 2) || (_errorCount >= 1 && (DateTime.Now - _lastDownloadTime).TotalSeconds >= 30))
                    {
                        isDownload = true;
                    }
                    else
                    {
                        isDownload = false;
                    }
                }
                _firstEnter = false;
                if (isDownload)
                {
                    _lastDownloadTime = DateTime.Now;
                }
            }
            string strategyForMC;
            if (isDownload)
            {
                WriteLog("站台策略資料下載:vendor=" + vendor + ",signal=" + signal);
                string MCUser = GetDataFeedsAccount(vendor);//登入帳號
                strategyForMC = GetOEMStrategy(MCUser);//https
                // Only a successful download, which reset the count to 0, overwrites the cached
                // profile, so a failed download leaves the last good copy in place.
                if (_errorCount == 0)
                {
                    SaveStrategyForMC(vendor, strategyForMC);
                }
            }
            // With isTest false, this gives up after 60 failed downloads or once more than 1800
            // seconds have passed since the first failure of the current run.
            if (_errorCount >= 1 && (_errorCount >= (isTest ? 10 : 60) || (DateTime.Now - _firstErrorTime).TotalSeconds > (isTest ? 25 : 1800)))
            {
                //don't check more then 60 times or 30 minutes from the 1st Error
                WriteLog("已達下載失敗60次或超過30分鐘，驗證失敗");
                return FailedCode;//授權碼失敗  
            }

            // Always reloads from the registry, whether or not a download happened this call, so
            // validation reflects whatever was last saved.
            strategyForMC = GetStrategyForMC(vendor);
            UpdateStrategies(strategyForMC);
            DebugLog("LastDownloadTime:" + _lastDownloadTime);
            DebugLog(string.Format("錯誤次數:{0}", _errorCount));
            return ReturnCodeBySignal(signal);
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance, and only logs.
        /// </summary>
        ~AuthChecker()
        {
            WriteLog("被Multicharts解構");
        }

    }
}
