using System;
using System.Net;
using System.Text;
using AlveNia.Net;
using AlveNia.Net.Events;
using AlveNia.Net.Native;
using Core.BelveLia.Enums;
using Core.BelveLia.Models;
using Core.Strategy;
using EvbeLia.JsonSupport;
using RegistryKeyRepository;

namespace Core.BelveLia
{
    /// <summary>
    /// The cloud connector that serves the phone app. ServicesLogin signs in to the cloud services
    /// with the account kept by WebApiLoginForm; the answer grants the web API (app) and strategy
    /// permissions and names the user's GUID and the message router. InitAppConnector then connects
    /// to the router (user: the GUID, password: the remote password set in AppSettingForm) and takes
    /// the app's requests on {guid}/signon, {guid}/{device}/{Exucute|Query|Subscribe|Unsubscribe|h}
    /// and LineServices/{guid}/{...}, answering each with what OnAppMsgRecv returns. Without a
    /// sign-in the connector stays off and nothing reaches the app.
    /// </summary>
    public class BelveLiaAPI
    {
        /// <summary>
        /// The order engine's handlers, in the order the constructor takes them.
        /// </summary>
        public class BelveLiaAPICallbackContainer
        {
            public BelveLiaAPICallbackContainer(
                Action<string> infoLog,
                Action<string> warnLog,
                Action<string> errorLog,
                Action<PermissionState, PermissionState, bool> onPermissionsUpdate,
                Action<DateTime> onNotifyPermissionTimeLimit,
                Action onStrategyPermissionErrorHint,
                Action onAppConnectorInited,
                Action<string> onServicesMsg,
                Func<SolaceTopic, string, string> onAppMsgRecv,
                Action<bool> onServicesLogin)
            {
                InfoLog = infoLog;
                WarnLog = warnLog;
                ErrorLog = errorLog;
                OnPermissionsUpdate = onPermissionsUpdate;
                OnNotifyPermissionTimeLimit = onNotifyPermissionTimeLimit;
                OnStrategyPermissionErrorHint = onStrategyPermissionErrorHint;
                OnAppConnectorInited = onAppConnectorInited;
                OnServicesMsg = onServicesMsg;
                OnAppMsgRecv = onAppMsgRecv;
                OnServicesLogin = onServicesLogin;
            }

            public Action<string> InfoLog { get; }
            public Action<string> WarnLog { get; }
            public Action<string> ErrorLog { get; }
            /// <summary>
            /// Web API permission, strategy permission, whether to show their messages even when
            /// nothing changed.
            /// </summary>
            public Action<PermissionState, PermissionState, bool> OnPermissionsUpdate { get; }
            /// <summary>
            /// The day the strategy permission ends.
            /// </summary>
            public Action<DateTime> OnNotifyPermissionTimeLimit { get; }
            /// <summary>
            /// The services could not check the permissions (they keep their last state).
            /// </summary>
            public Action OnStrategyPermissionErrorHint { get; }
            /// <summary>
            /// The connector is (re)connected: every subscription of the app starts over.
            /// </summary>
            public Action OnAppConnectorInited { get; }
            /// <summary>
            /// The outcome of a sign-in, for the main log.
            /// </summary>
            public Action<string> OnServicesMsg { get; }
            /// <summary>
            /// A request of the app (topic, JSON); returns the JSON answer, or "" for none.
            /// </summary>
            public Func<SolaceTopic, string, string> OnAppMsgRecv { get; }
            /// <summary>
            /// true when a sign-in starts, false when it ends.
            /// </summary>
            public Action<bool> OnServicesLogin { get; }
        }

        private const string LINE_SERVICES = "LineServices";
        /// <summary>
        /// The code names no address for the services; this host does not answer.
        /// </summary>
        private const string SERVICES_URL = "https://app-services.example/api/";
        private static readonly string[] APP_REQUESTS = { "Exucute", "Query", "Subscribe", "Unsubscribe", "h" };

        public static BelveLiaAPI Instance { get; } = new BelveLiaAPI();

        private BelveLiaAPICallbackContainer _callbacks;
        private MCKind _kind;
        private string _settingKey;
        private bool _sendApp;
        private ServicesLoginData _login;
        private SolaceMessenger _connector;
        private readonly object _connectorLock = new object();

        private BelveLiaAPI()
        {
        }

        /// <summary>
        /// The signed-in user's GUID: the first level of every app topic. Null before a sign-in.
        /// </summary>
        public string UserGuid => _login?.userGuid;

        /// <summary>
        /// The device that signed on last; only its requests are served.
        /// </summary>
        public string CurrentDeviceID { get; set; }

        public DateTime LastAppHeartBeatTime { get; set; }

        /// <summary>
        /// Whether data is sent to the app (kept in the settings key).
        /// </summary>
        public bool SendApp
        {
            get => _sendApp;
            set
            {
                _sendApp = value;
                RegistryHelper.SetValue(_settingKey, "SendApp", value ? "1" : "0");
            }
        }

        /// <summary>
        /// The cloud services account that ServicesLogin signs in with.
        /// </summary>
        public string ServicesAccount => RegistryHelper.GetValue(_settingKey, "Account", "");

        /// <param name="regPath">The program's registry key; the settings are kept in its BelveLia key.</param>
        public void Initialize(MCKind kind, BelveLiaAPICallbackContainer callbacks, string regPath)
        {
            _kind = kind;
            _callbacks = callbacks;
            _settingKey = regPath + @"\BelveLia";
            _sendApp = RegistryHelper.GetValue(_settingKey, "SendApp", "0") == "1";
        }

        public void SetServicesAccount(string account, string password)
        {
            RegistryHelper.SetValue(_settingKey, "Account", account);
            RegistryHelper.SetValue(_settingKey, "Password", password);
        }

        /// <summary>
        /// The password the app and the connector sign on to the message router with.
        /// </summary>
        public void SetRemotePwd(string pwd)
        {
            RegistryHelper.SetValue(_settingKey, "RemotePwd", pwd);
        }

        /// <summary>
        /// Signs in to the cloud services. Success grants the permissions the answer holds; Kick
        /// withdraws them; Warn (the services could not check them) keeps them as they are.
        /// </summary>
        /// <param name="forceShowPopup">Show the permission messages even when nothing changed.</param>
        public ServicesLoginResult ServicesLogin(bool forceShowPopup)
        {
            _callbacks?.OnServicesLogin?.Invoke(true);
            try
            {
                var result = Login(forceShowPopup);
                _callbacks?.OnServicesMsg?.Invoke("雲端服務登入" + (result.Success ? "成功" : "失敗:" + result.Msg));
                return result;
            }
            finally
            {
                _callbacks?.OnServicesLogin?.Invoke(false);
            }
        }

        private ServicesLoginResult Login(bool forceShowPopup)
        {
            string account = ServicesAccount;
            if (string.IsNullOrEmpty(account))
                return new ServicesLoginResult { Success = false, Msg = "尚未設定雲端服務帳號" };

            ServicesLoginResponse response;
            try
            {
                response = JsonHelper.Deserialize<ServicesLoginResponse>(Post("Login", new
                {
                    account,
                    password = RegistryHelper.GetValue(_settingKey, "Password", ""),
                    kind = _kind.ToString()
                }));
            }
            catch (Exception ex)
            {
                WarnLog("雲端服務登入失敗:" + ex.Message);
                return new ServicesLoginResult { Success = false, Msg = ex.Message };
            }

            switch (response.rspCode)
            {
                case EServicesRspCodeType.Success:
                case EServicesRspCodeType.Reconnect:
                    {
                        var data = response.data;
                        _login = data;
                        _callbacks?.OnPermissionsUpdate?.Invoke(
                            new PermissionState { Enable = data.webApi, StateMsg = data.webApiMsg },
                            new PermissionState { Enable = data.strategy, StateMsg = data.strategyMsg },
                            forceShowPopup);
                        if (data.strategyLimit.HasValue)
                            _callbacks?.OnNotifyPermissionTimeLimit?.Invoke(data.strategyLimit.Value);
                        // The services ask for the connector to be connected again.
                        if (response.rspCode == EServicesRspCodeType.Reconnect)
                            InitAppConnector();
                        return new ServicesLoginResult { Success = true, Msg = response.rspMsg };
                    }
                case EServicesRspCodeType.Kick:
                    {
                        _login = null;
                        var denied = new PermissionState { Enable = false, StateMsg = response.rspMsg };
                        _callbacks?.OnPermissionsUpdate?.Invoke(denied, denied, forceShowPopup);
                        break;
                    }
                default:
                    _callbacks?.OnStrategyPermissionErrorHint?.Invoke();
                    break;
            }
            return new ServicesLoginResult { Success = false, Msg = response.rspMsg };
        }

        /// <summary>
        /// Warns when no remote password is set: without it the app cannot sign on.
        /// </summary>
        public void CheckRemotePwdExist()
        {
            if (string.IsNullOrEmpty(RegistryHelper.GetValue(_settingKey, "RemotePwd", "")))
                WarnLog("尚未設定APP遠端密碼，APP無法連線，請於APP設定中設定");
        }

        /// <summary>
        /// (Re)connects the app connector. It stays off while sending to the app is off, before a
        /// sign-in, or without a remote password.
        /// </summary>
        public void InitAppConnector()
        {
            lock (_connectorLock)
            {
                if (_connector != null)
                {
                    _connector.Dispose();
                    _connector = null;
                }
                if (!_sendApp)
                {
                    InfoLog("APP傳送未開啟，APP連線器不啟動");
                    return;
                }
                if (_login == null)
                {
                    InfoLog("尚未登入雲端服務，APP連線器不啟動");
                    return;
                }
                string pwd = RegistryHelper.GetValue(_settingKey, "RemotePwd", "");
                if (string.IsNullOrEmpty(pwd))
                {
                    WarnLog("尚未設定APP遠端密碼，APP連線器不啟動");
                    return;
                }

                var connector = new SolaceMessenger(_login.host, _login.vpn, UserGuid, pwd);
                connector.OnLog += Connector_OnLog;
                connector.OnReceive += Connector_OnReceive;
                var rtn = connector.Connect();
                if (rtn != SolRtnCode.SOLCLIENT_OK)
                {
                    ErrorLog("APP連線器連線失敗:" + rtn);
                    connector.Dispose();
                    return;
                }
                connector.SubscribeTopic(UserGuid + "/signon");
                foreach (var request in APP_REQUESTS)
                    connector.SubscribeTopic(UserGuid + "/*/" + request);
                connector.SubscribeTopic(LINE_SERVICES + "/" + UserGuid + "/*");
                _connector = connector;
            }
            _callbacks?.OnAppConnectorInited?.Invoke();
        }

        public bool TopicIsLineServices(SolaceTopic topic)
        {
            return topic.Head?.Name == LINE_SERVICES;
        }

        /// <param name="err">Null when sent, else why not.</param>
        public void PublishAppData(string topic, string msg, out string err)
        {
            var connector = _connector;
            if (connector == null)
            {
                err = "APP連線器未啟動";
                return;
            }
            var rtn = connector.Publish(topic, Encoding.UTF8.GetBytes(msg));
            err = rtn == SolRtnCode.SOLCLIENT_OK ? null : "推送失敗:" + rtn;
        }

        /// <summary>
        /// Sends a push notice to the user's phone through the cloud services; true when sent.
        /// </summary>
        public bool SendAPPNotification(EAPPNotificationType type, string msg)
        {
            if (!_sendApp || _login == null)
                return false;
            try
            {
                Post("Notify", new { userGuid = UserGuid, type = (int)type, msg });
                return true;
            }
            catch (Exception ex)
            {
                WarnLog("APP推播失敗:" + ex.Message);
                return false;
            }
        }

        private void Connector_OnReceive(SolaceReceivePackage recv)
        {
            string json = Encoding.UTF8.GetString(recv.BinaryAttachment ?? new byte[0]);
            string answer = _callbacks?.OnAppMsgRecv?.Invoke(new SolaceTopic(recv.TopicName), json);
            // Only a request (with a reply topic) gets the answer.
            if (recv.Message.ReplyTo != null && !string.IsNullOrEmpty(answer))
                recv.Receiver.SendReply(recv.Message, Encoding.UTF8.GetBytes(answer));
        }

        private void Connector_OnLog(LogLevel level, string msg)
        {
            if (level == LogLevel.Error)
                ErrorLog(msg);
            else if (level == LogLevel.Warn)
                WarnLog(msg);
            else
                InfoLog(msg);
        }

        private string Post(string service, object data)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(SERVICES_URL + service, JsonHelper.Serialize(data));
            }
        }

        private void InfoLog(string msg) => _callbacks?.InfoLog?.Invoke("[BelveLia]" + msg);
        private void WarnLog(string msg) => _callbacks?.WarnLog?.Invoke("[BelveLia]" + msg);
        private void ErrorLog(string msg) => _callbacks?.ErrorLog?.Invoke("[BelveLia]" + msg);
    }
}
