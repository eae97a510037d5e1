/*
 * Registers a COM-visible trading plugin and logs users in for it. ImplMCTP passes its registry
 * key, log folder, icon and caption to its base class, and registers a single futures broker type.
 * YFPropertyDlg is the property window that ImplMCTP points to through its CLSID. FenviviaLogin
 * opens BrokerLoginForm with a YFBrokerLogin, which checks the account against a web service and,
 * for ordinary accounts, requires a currently valid local certificate. FenviviaLogin then saves
 * the connection settings for school, test or production mode and returns the user and licence.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using Core.BaseImplMCTP;
using Core.PELRATOR;
using Core.BaseBroker;
using Core.GlobalData;
using WebUrl35;
using Core.BaseImplMCTP.OEM;
using RALVERIX.Forms;
using RALVERIX.Properties;
using System.Security.Cryptography.X509Certificates;
using EvbeLia.SecuritySupport;
using System.Text.RegularExpressions;

namespace MCTP.YF
{
    /// <summary>
    /// The Guid and ProgId fix this class's COM identity, so changing them makes existing
    /// registrations point at nothing.
    /// </summary>
    [Guid("92BB9E86-8BDB-4e0a-BC9E-D18D6EB0BC84"),
        ClassInterface(ClassInterfaceType.AutoDual),
        ComVisible(true),
        ProgId("MCTP.YF.12")]
    public class ImplMCTP : BaseImplMCTP
    {
        /// <summary>
        /// YFBrokerLogin._REG_TRDING_SERVER holds the same path as a separate string, so the two
        /// must be changed together.
        /// </summary>
        public const string CommonRegKey = @"Software\TS Support\Obbera MultiCharts\TraderServer\Obbera";
        public const string AppCaption = "元大MultiCharts";

        protected override string _DefaultArkID { get; } = "ORDER_YT";

        /// <summary>
        /// Uses the same log folder as YFBrokerLogin's logger and enables only the Future trade
        /// module, matching the single broker registered below.
        /// </summary>
        public ImplMCTP() : base(Core.MCKind.Obbera, CommonRegKey, @"C:\ObberaMC12log\", Resources.YTMCLogo, AppCaption, true, new[] { ETradeModule.Future })
        { }


        public override string PropertyWindowCLSID
        {
            get
            {
                // Must equal the CLSID that YFPropertyDlg stores into its base, or the host would
                // look for a different dialog.
                return YFPropertyDlg.CLSID;
            }
        }

        protected override void RegisterBroker(BrokerManager manager)
        {
            manager.RegisterFutureBroker(typeof(ObberaBroker.ObberaBroker));
        }
    }

    [Guid("F8D04E10-1B59-47f5-A35D-89BD7E6E42EC"),
        ClassInterface(ClassInterfaceType.AutoDual),
        ComVisible(true)]
    public class YFPropertyDlg : MCPropertyDlg
    {
        public const string Guid = "F8D04E10-1B59-47f5-A35D-89BD7E6E42EC";
        /// <summary>
        /// The braced form of Guid; both must match the class's Guid attribute.
        /// </summary>
        public const string CLSID = "{F8D04E10-1B59-47f5-A35D-89BD7E6E42EC}";

        public YFPropertyDlg() : base(ImplMCTP.CommonRegKey, Resources.YTMCLogo, ImplMCTP.AppCaption)
        {
            this.CLSID_ = CLSID;
        }
        public string PropertyWindowCLSID
        {
            get { return YFPropertyDlg.CLSID; }
        }
    }
}

namespace RALVERIX
{
    public class YFBrokerLogin : ABrokerLogin
    {
        /// <summary>
        /// Static fields are set before instance initializers run, so the logger name is built from
        /// _OEM_MC_TYPE, giving "YF_MC12x86".
        /// </summary>
        private Logger.MCLogger _logger = Logger.MCLogger.GetInstance($"YF_{_OEM_MC_TYPE}", @"C:\ObberaMC12log\", 500);
        static string _LOGIN_URL = "https://www.broker.example/YTMCCHECK/YTMCCHECK.asmx/GETMCREGINFO2";
        static string _BROKER_WEB = "http://multicharts.broker.example/download_001.html";
        static string _DRM_KEY = "<DRM_KEY>";

        static string _REG_TRDING_SERVER = @"Software\TS Support\Obbera MultiCharts\TraderServer\Obbera";
        static string _OEM_MC_TYPE = "MC12x86";
        static string _REG_ROOT = @"Software\TS Support\Obbera MultiCharts";
        protected override string _DataFeedsAESKey { get; } = "<DATAFEEDS_AES_KEY>";

        /// <summary>
        /// Sends the account encrypted under the DRM key and the password encrypted under the DRM
        /// key plus the account, then decrypts the XML reply's text using the account as key. The
        /// reply must split on '|' into at least two fields, with the first starting with
        /// "SUCCESS". For example, "SUCCESS|x" passes, while "SUCCESS" alone fails and its text
        /// becomes the error message.
        /// </summary>
        public override OEMLoginInfo GetOEMLoginInformation(string acct, string pwd, object param = null)
        {
            HttpAgent agent = new HttpAgent(_LOGIN_URL, 100);
            agent.IgnoreSSLErrors = false;
            agent.WithData("idno", Encrypt(_DRM_KEY, acct));
            agent.WithData("key", Encrypt($"{_DRM_KEY}{acct}", pwd));
            agent.WithData("ver", _OEM_MC_TYPE);
            agent.ExecGet();

            _logger.Info("白牌登入...");

            string errMsg = string.Empty;
            if (agent.IsResponseSuccess)
            {
                string rtnStr = agent.ResponseContent;
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, DTDs or external entities named in the reply are not fetched
                // while parsing.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(rtnStr);
                // InnerText joins every text node in the document, so the whole reply body is
                // treated as one ciphertext.
                string strXmlMsg = xmlDoc.InnerText;
                string rtnMsg = Decrypt(acct, strXmlMsg); //rtnMsg 含 '|'

                string[] aryMsg = null;
                try
                {
                    // If Decrypt returns null, Split throws; aryMsg then stays null and the
                    // failure branch is taken.
                    aryMsg = rtnMsg.Split('|');
                }
                catch (Exception) { }

                if (aryMsg != null && aryMsg[0].StartsWith("SUCCESS") && aryMsg.Length >= 2)
                {
                    // Accounts with the YTF prefix, in any case, skip the certificate check;
                    // ShowLoginDialog uses the same prefix to pick school mode, so the two checks
                    // must stay in step.
                    if (acct.StartsWith("YTF", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _logger.Info("校園版登入成功...");
                        return CreateOEMLoginInfo(acct, pwd, aryMsg);
                    }
                    else
                    {
                        string certificateId = GetCertificateID(acct);
                        // Accepts certificates that match either the account-derived ID or the
                        // fixed name "OBBERA".
                        var certificates = CertificateHelper.LoadCertificates(new string[] { certificateId, "OBBERA" });

                        if (certificates.Count <= 0)
                        {
                            _logger.Info("登入失敗：無可用憑證...");
                            return FailedOEMLoginInfo("無可用憑證");
                        }

                        var now = DateTime.Now;
                        // Among the certificates valid at the single moment captured in now, the
                        // most recently issued one is chosen.
                        var certificate = certificates.Where(c => CertificateHelper.CheckValidCertificate(now, c))
                            .OrderByDescending(c => c.NotBefore)
                            .FirstOrDefault();
                        if (certificate != null)
                        {
                            // 登入成功
                            _logger.Info("登入成功...");
                            return CreateOEMLoginInfo(acct, pwd, aryMsg);
                        }
                        else
                        {
                            // 登入失敗：憑證已過期
                            certificate = certificates.FirstOrDefault();
                            _logger.Info($"登入失敗：憑證已過期...到期日-{certificate?.NotAfter}");
                            return FailedOEMLoginInfo($"憑證已過期...到期日-{certificate?.NotAfter}");
                        }
                    }
                }
                else
                {//登入失敗
                    errMsg = rtnMsg;
                }
            }
            else
            {//連結伺服器失敗
                errMsg = agent.ResponseContent;
            }
            // Both the rejected-reply path and the connection-failure path end here with only the
            // message filled in.
            return FailedOEMLoginInfo(errMsg);
        }

        private OEMLoginInfo FailedOEMLoginInfo(string rtnMsg)
        {
            return new OEMLoginInfo()
            {
                ServerMsg = rtnMsg
            };
        }

        /// <summary>
        /// ShowLoginDialog reads BrokerWeb from these defaults to build the update arguments.
        /// </summary>
        protected override OEMDefaultData GenOEMDefaultData()
        {
            string regRoot = _REG_ROOT;
            string regBroker = _REG_TRDING_SERVER;
            string webBroker = _BROKER_WEB;

            string componentName = "Obbera MultiCharts.exe";
            string componentUrl = "http://download.broker.example/download/元大MultiCharts12完整安裝包.exe";

            string dll1Name = "RALVERIX.dll";
            string dll1Url = "http://download.broker.example/download/元大MultiCharts12下單元件.exe";

            string dll2Name = "Datafeed.ObberaV2.dll";
            string dll2Url = "http://download.broker.example/download/元大MultiCharts12數據源.exe";

            return new OEMDefaultData(typeof(ObberaBroker.ObberaBroker),
                                    regRoot, regBroker, componentName, componentUrl,
                                     dll1Name, dll1Url, dll2Name, dll2Url, webBroker);
        }

    }

    [ComVisible(true),
    Guid("AA570DE5-6EE3-4455-83C2-0424DB63C265"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("FenviviaLogin.YF.12")]
    public class FenviviaLogin : IFenviviaLogin, IFenviviaLoginBase
    {
        public int getmonth()
        {
            // Gives the local month, 1 to 12.
            return DateTime.Now.Month;
        }

        /// <summary>
        /// Returns false when the dialog is cancelled or fails, or when a forced update is needed.
        /// On those paths mcUser and mcLicence stay empty strings.
        /// </summary>
        public virtual bool ShowLoginDialog(out string mcUser, out string mcLicence)
        {
            mcUser = String.Empty;
            mcLicence = String.Empty;

            YFBrokerLogin YFBrokerLogin = new YFBrokerLogin();
            BrokerLoginForm brokerLogin = new BrokerLoginForm(YFBrokerLogin);
            OEMLoginInfo loginInfo = brokerLogin.ShowLoginDialog();
            // The login result is taken before Dispose; brokerLogin.LoginForTest is still read
            // further down.
            brokerLogin.Dispose();
            if (loginInfo?.HasInfo != true)
                return false;

            if (loginInfo.NeedUpdateComponent)
            {

                OEMDefaultData defData = YFBrokerLogin.OEMDefData;
                string args = this.BuildUpdateArgs(loginInfo, defData.BrokerWeb);
                // Starts the component updater; unless the update is forced, login continues with
                // the current components.
                this.OpenUpdateProcess("元大MultiCharts", "YFComponent.exe", args, null);

                if (loginInfo.NeedUpdateFource)
                {
                    return false;
                }
            }

            Regex acct_regex = new Regex("^YTF.*", RegexOptions.IgnoreCase);
            if (acct_regex.IsMatch(loginInfo.BrokerAcct))
            {
                // School mode stores empty connection fields and calls ResetParts instead of
                // enabling the futures parts.
                YFBrokerLogin.OnSchoolModeLogin(loginInfo);
                YFBrokerLogin.SaveFutureBrokerConnectParam("", "", "", "", "");
                YFBrokerLogin.ResetParts();
            }
            else
            {
                // The form's test flag chooses between the test endpoint and the production
                // endpoint.
                if (brokerLogin.LoginForTest)
                    YFBrokerLogin.SaveFutureBrokerConnectParamForTest(loginInfo.BrokerAcct, loginInfo.BrokerPwd, "apitest.broker.example:6002", "", "");
                else
                    YFBrokerLogin.SaveFutureBrokerConnectParam(loginInfo.BrokerAcct, loginInfo.BrokerPwd, "qapi.broker.example:443", "", "");

                YFBrokerLogin.SetFutureParts(true);
            }

            // All three modes save data-feed login info and the strategy name before the outputs
            // are filled.
            YFBrokerLogin.SaveLoginInfoForDF(loginInfo);
            string mcStrategyName = YFBrokerLogin.GetOEMStrategy(loginInfo);
            YFBrokerLogin.SaveStrategyForMC(mcStrategyName);

            mcUser = loginInfo.MCUser;
            mcLicence = loginInfo.LicenceCode;
            return true;
        }
    }
}
