/*
 * Wraps one Solace client session for connecting, publishing, subscribing, request/reply and
 * recovery after the broker drops the link. The constructors only store SessionProperties and
 * start the process-wide context factory. Connect must run before any send or subscribe, because
 * those calls return a not-ready code while SessionConnected is false. The session passes incoming
 * messages to HandleRequestMessage and lifecycle events to HandleSessionEvent. In retain mode,
 * HandleSessionEvent starts background threads that replay the recorded subscriptions or retry
 * Connect. Subscriptions and in-flight request reply topics are kept in two lock-guarded
 * dictionaries that these threads and callers share.
 */
using AlveNia.Net.ExceptionLib;
using AlveNia.Net.Events;
using AlveNia.Net.Interface;
using FenviviaSslExt;
using SolaceSystems.Solclient.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace AlveNia.Net.Native
{
    /// <summary>
    /// Every public send, subscribe and reply method returns the library ReturnCode cast to
    /// SolRtnCode. Exceptions inside the try blocks become SOLCLIENT_FAIL and are reported through
    /// OnLog.
    /// </summary>
    public class SolaceMessenger : ISolaceMessenger<IMessage, SolaceReceivePackage>, IDisposable
    {
        #region ==== Define ====
        /// <summary>
        /// Used by OnCriticalDisconnect, which passes this messenger as sender.
        /// </summary>
        public delegate void CriticalDisconnectHandler(object sender);

        /// <summary>
        /// Connect sets Connected, the Reconnecting session event sets Reconnecting, and Dispose
        /// sets Disposed. HandleSessionEvent acts on Reconnected and DownError only while the state
        /// is Reconnecting.
        /// </summary>
        private enum ESolaceCenterStableState
        {
            Inited = 0,
            Connected = 1,
            Reconnecting = 2,
            Disconnected = 3,
            Disposed = 4,
        }
        #endregion

        #region ==== Static ====
        /// <summary>
        /// Shared by every instance in the process, because ContextFactory.Instance is a singleton.
        /// </summary>
        private static ContextFactoryProperties ContextFactoryProperties;
        private static bool _staticInited = false;
        /// <summary>
        /// Only the first call initializes the factory, with library logging at Warning level.
        /// Later calls see _staticInited and return at once.
        /// </summary>
        public static void StaticInit()
        {
            if (_staticInited) return;
            ContextFactoryProperties = new ContextFactoryProperties()
            {
                SolClientLogLevel = SolLogLevel.Warning
            };
            ContextFactory.Instance.Init(ContextFactoryProperties);

            _staticInited = true;
        }

        public static void Cleanup()
        {
            ContextFactory.Instance.Cleanup();
        }
        #endregion

        /// <summary>
        /// Raised by ProcessReConnect after its last failed Connect, just before the messenger
        /// disposes itself.
        /// </summary>
        public event CriticalDisconnectHandler OnCriticalDisconnect;

        #region ==== Entity ====
        public SessionProperties SessionProperties { get; private set; }
        public IContext Context { get; private set; }
        public ISession Session { get; private set; }
        /// <summary>
        /// All send, reply, publish and subscribe paths check this flag first. Only a successful
        /// Connect sets it to true.
        /// </summary>
        public bool SessionConnected { get; private set; }

        /// <summary>
        /// When false, HandleSessionEvent only forwards events and starts no re-subscribe or
        /// reconnect threads.
        /// </summary>
        public bool RetainMode { get; set; } = true;
        /// <summary>
        /// Attempt limit for ProcessReConnect, separate from the library's own ReconnectRetries.
        /// With 5, Connect runs on retry 0 through 4, with four sleeps between them; the failure on
        /// retry 4 meets 4 &gt;= 5 - 1 and gives up. A value of 0 or 1 gives up after the first
        /// failure.
        /// </summary>
        public int ReconnectCount { get; set; } = 5;
        /// <summary>
        /// Milliseconds ProcessReConnect sleeps between failed Connect attempts.
        /// </summary>
        public int ReconnectIntervalt { get; set; } = 3000;

        #region ==== Queue ====
        private object _requestingLocker = new object();
        /// <summary>
        /// Maps each response topic of a request in flight to that request message. SendRequest
        /// adds an entry before sending and removes it after, and HandleRequestMessage reads it.
        /// </summary>
        private Dictionary<SolaceTopic, IMessage> _requestingTopics = new Dictionary<SolaceTopic, IMessage>();
        #endregion
        private object _subscriptionLocker = new object();
        /// <summary>
        /// Topics whose Subscribe returned OK, with the ITopic used. ProcessReSubscribe replays
        /// them after a reconnect.
        /// </summary>
        private Dictionary<SolaceTopic, ISubscription> _subscribedTopics = new Dictionary<SolaceTopic, ISubscription>();
        public List<SolaceTopic> SubscribedTopics
        {
            // Returns a copy of the keys taken under the lock, so callers may enumerate it while
            // subscriptions change.
            get
            {
                lock (_subscriptionLocker)
                    return _subscribedTopics.Keys.ToList();
            }
        }
        #endregion

        #region ==== Constructor ====
        /// <summary>
        /// reconnectCount goes to the library's ReconnectRetries, not to the ReconnectCount
        /// property. The trust store is set even when useSSL is false.
        /// </summary>
        public SolaceMessenger(string host, string vpnName, string userName, string pwd, int reconnectCount = 3, bool retainMode = true, bool useSSL = false)
        {
            //ensure all cert chains have been loaded for the host.
            try
            {
                // A failure while preloading the chain is ignored, so construction goes on without
                // it.
                SslHelper.PreloadX509SslChain(host, SslProtocols.Tls12);
            }
            catch { }

            // The trust store is every certificate readable from the root and certificate
            // authority stores in both CurrentUser and LocalMachine. A store that cannot be
            // opened is skipped.
            X509CertificateCollection certs = GetAllCertificates();
            if (useSSL && !host.StartsWith("tcps://")) { host = "tcps://" + host; }
            var sessionProperties = new SessionProperties()
            {
                Host = host,
                VPNName = vpnName,
                UserName = userName,
                Password = pwd,
                ReconnectRetries = reconnectCount,
                SSLTrustStore = certs
            };

            this.RetainMode = retainMode;

            // Does not connect. The caller must call Connect afterwards.
            Init(sessionProperties);
        }

        /// <summary>
        /// Takes the caller's properties unchanged, with no SSL prefix and no trust store added.
        /// stableMode sets RetainMode.
        /// </summary>
        public SolaceMessenger(SessionProperties sessionProperties, bool stableMode = true)
        {
            this.RetainMode = stableMode;

            Init(sessionProperties);
        }

        private ESolaceCenterStableState _stableState;
        /// <summary>
        /// Kept so a later DownError event can abort the previous reconnect thread before starting
        /// another.
        /// </summary>
        private Thread _reconnectThread;
        private Thread _reSubscribeThread;
        /// <summary>
        /// Shared by both constructors. It leaves SessionConnected false until Connect succeeds.
        /// </summary>
        private void Init(SessionProperties sessionProperties)
        {
            this.SessionConnected = false;

            StaticInit();
            this.SessionProperties = sessionProperties;

            this._stableState = ESolaceCenterStableState.Inited;
        }

        /// <summary>
        /// Used for the first connection and again by ProcessReConnect. It disposes any existing
        /// context and session and builds new ones from the stored SessionProperties. On a non-OK
        /// code it clears SessionConnected but leaves _stableState unchanged.
        /// </summary>
        public SolRtnCode Connect()
        {
            InfoLog("Begin Connect Solace");
            InfoLog("ContextFactory CreateContext");
            if (this.Context != null) this.Context.Dispose();

            // CreateContext is outside the try, so an exception from it reaches the caller instead
            // of becoming SOLCLIENT_FAIL.
            this.Context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);

            try
            {
                InfoLog("ContextFactory CreateSession");
                if (this.Session != null) this.Session.Dispose();
                // Wires every received message to HandleRequestMessage and every session event to
                // HandleSessionEvent for this session.
                this.Session = this.Context.CreateSession(SessionProperties, HandleRequestMessage, HandleSessionEvent);
                InfoLog("Session Connect - Start");
                ReturnCode rtn = this.Session.Connect();
                if (rtn == ReturnCode.SOLCLIENT_OK)
                {
                    InfoLog("Session Connect - Success");
                    this.SessionConnected = true;
                    this._stableState = ESolaceCenterStableState.Connected;
                }
                else
                {
                    WarnLog("Session Connect - Failed rtn = " + rtn.ToString());
                    this.SessionConnected = false;
                }
                return (SolRtnCode)rtn;
            }
            catch (Exception ex)
            {
                // An OperationErrorException carries the library's own error text in ErrorInfo,
                // which is logged in place of the exception message when present.
                if (ex is OperationErrorException)
                {
                    var oee = (OperationErrorException)(ex);
                    if (oee.ErrorInfo != null)
                    {
                        ErrorLog("Session Connect - Failed :" + oee.ErrorInfo.ErrorStr);
                    }
                    else
                    {
                        ErrorLog("Session Connect - Failed :" + ex.Message);
                    }
                }
                else
                {
                    ErrorLog("Session Connect - Failed :" + ex.Message);
                }
                return (SolRtnCode)ReturnCode.SOLCLIENT_FAIL;
            }
        }

        /// <summary>
        /// The receive and session-event handlers are cleared before disconnecting, so teardown
        /// callbacks no longer reach subscribers. OnLog stays attached. Any exception, such as
        /// Session being null because Connect never ran, is logged and swallowed, and _stableState
        /// then stays unchanged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                InfoLog("Dispose - Start");
                this.OnReceive = null;
                this.OnSolaceSessionEvent = null;
                InfoLog("Session - Disconnect");
                this.Session.Disconnect();
                this.Session.Dispose();
                this.Context.Dispose();
                this.SessionConnected = false;
                InfoLog("Dispose - End");
                this._stableState = ESolaceCenterStableState.Disposed;
            }
            catch (Exception ex)
            {
                ErrorLog("Dispose - Failed :" + ex.Message);
            }
        }
        #endregion


        #region ==== Method ====
        /// <summary>
        /// Runs on the library callback thread. A message on a topic held in _requestingTopics
        /// never reaches OnReceive. If it is not a reply, it is sent back as the reply to the
        /// stored request; a reply there is simply dropped by this handler. Every other message is
        /// wrapped in a SolaceReceivePackage with this messenger as Receiver.
        /// </summary>
        private void HandleRequestMessage(object source, MessageEventArgs args)
        {
            InfoLog("HandleRequestMessage:Topic=" + args.Message.Destination.Name);
            // SendReply runs while this lock is held, so SendRequest cannot register or remove a
            // response topic until the reply has been sent.
            lock (_requestingLocker)
            {
                if (_requestingTopics.ContainsKey(args.Message.Destination.Name))
                {
                    if (!args.Message.IsReplyMessage)
                    {
                        IMessage request = _requestingTopics[args.Message.Destination.Name];
                        InfoLog("HandleSelfRequest:ResponseTopic=" + request.ReplyTo.Name);
                        ReturnCode rtn = (ReturnCode)this.SendReply(request, args.Message);
                        if (rtn != ReturnCode.SOLCLIENT_OK)
                        {
                            InfoLog("HandleSelfRequestFailed:ResponseTopic=" + request.ReplyTo.Name + "|rtn=" + rtn);
                        }
                    }
                    return;
                }
            }
            if (OnReceive != null)
                OnReceive(new SolaceReceivePackage()
                {
                    Receiver = this,
                    Source = source,
                    OriginalArgs = args
                });
        }

        /// <summary>
        /// Every event is forwarded to OnSolaceSessionEvent before any retain-mode handling.
        /// Example: a Reconnecting event sets the state. A later Reconnected event starts a
        /// re-subscribe thread, while a DownError event starts ProcessReConnect on its own thread.
        /// </summary>
        private void HandleSessionEvent(object source, SessionEventArgs args)
        {
            InfoLog("HandleSessionEvent:" + args.Event.ToString());
            OnSolaceSessionEvent?.Invoke(source, args);
            if (RetainMode)
            {
                if (args.Event == SessionEvent.Reconnected && this._stableState == ESolaceCenterStableState.Reconnecting)
                {
                    try
                    {
                        // Only one replay loop should run at a time, so the earlier thread is
                        // aborted. Any exception from Abort, which some runtimes do not support,
                        // is ignored.
                        if (this._reSubscribeThread != null)
                            this._reSubscribeThread.Abort();
                    }
                    catch { }
                    this._reSubscribeThread = new Thread(new ThreadStart(() =>
                    {
                        ProcessReSubscribe();
                    }));
                    // A background thread does not keep the process alive if the application exits
                    // during a replay.
                    this._reSubscribeThread.IsBackground = true;
                    this._reSubscribeThread.Start();
                }
                else if (args.Event == SessionEvent.DownError && this._stableState == ESolaceCenterStableState.Reconnecting)
                {
                    try
                    {
                        if (this._reconnectThread != null)
                            this._reconnectThread.Abort();
                    }
                    catch { }
                    this._reconnectThread = new Thread(new ThreadStart(() =>
                    {
                        ProcessReConnect();
                    }));
                    this._reconnectThread.IsBackground = true;
                    this._reconnectThread.Start();
                }
                else if (args.Event == SessionEvent.Reconnecting)
                {
                    this._stableState = ESolaceCenterStableState.Reconnecting;
                }
            }
        }

        /// <summary>
        /// A topic refused as not ready is not recorded, so ProcessReSubscribe will not replay it.
        /// Subscribing an already recorded topic still goes to the session, but the dictionary
        /// keeps the first ITopic.
        /// </summary>
        public SolRtnCode SubscribeTopic(SolaceTopic topic)
        {
            try
            {
                if (!SessionConnected)
                {
                    WarnLog(String.Format("SubscribeTopic ReturnCode = {0}", ReturnCode.SOLCLIENT_NOT_READY));
                    return (SolRtnCode)ReturnCode.SOLCLIENT_NOT_READY;
                }
                InfoLog(String.Format("CreateTopic {0}", topic));
                ITopic t = ContextFactory.Instance.CreateTopic(topic);
                InfoLog(String.Format("Subscribe : {0}", topic));
                // The true argument makes the call wait for the broker's confirmation before
                // returning the code.
                ReturnCode rtn = this.Session.Subscribe(t, true);
                InfoLog("SubscribeDone ReturnCode = " + rtn);
                if (rtn == ReturnCode.SOLCLIENT_OK)
                {
                    lock (_subscriptionLocker)
                    {
                        if (!_subscribedTopics.ContainsKey(topic))
                        {
                            _subscribedTopics.Add(topic, t);
                        }
                    }
                }
                return (SolRtnCode)rtn;
            }
            catch (Exception ex)
            {
                ErrorLog("SubscribeTopic Error:" + ex.Message +
                    "|" + ex.GetSimplifiedStackTrace());
                return (SolRtnCode)ReturnCode.SOLCLIENT_FAIL;
            }
        }

        /// <summary>
        /// Reuses the recorded ITopic when there is one, and otherwise builds a fresh one so the
        /// session can still unsubscribe. The entry is removed only on OK, so after a failed
        /// unsubscribe the topic is still replayed after a reconnect.
        /// </summary>
        public SolRtnCode UnSubscribeTopic(SolaceTopic topic)
        {
            try
            {
                InfoLog("UnSubscribeTopic");
                if (!SessionConnected)
                {
                    InfoLog(String.Format("UnSubscribeTopic ReturnCode = {0}", ReturnCode.SOLCLIENT_NOT_READY));
                    return (SolRtnCode)ReturnCode.SOLCLIENT_NOT_READY;
                }

                ReturnCode rtn = ReturnCode.SOLCLIENT_OK;
                if (_subscribedTopics.ContainsKey(topic))
                {
                    rtn = this.Session.Unsubscribe(_subscribedTopics[topic], true);
                }
                else
                {
                    ITopic t = ContextFactory.Instance.CreateTopic(topic);
                    rtn = this.Session.Unsubscribe(t, true);
                }
                if (rtn == ReturnCode.SOLCLIENT_OK)
                {
                    lock (_subscriptionLocker)
                    {
                        if (_subscribedTopics.ContainsKey(topic))
                        {
                            _subscribedTopics.Remove(topic);
                        }
                    }
                }
                InfoLog("UnSubscribeTopic ReturnCode = " + rtn);
                return (SolRtnCode)rtn;
            }
            catch (Exception ex)
            {
                ErrorLog("UnSubscribeTopic Error:" + ex.Message +
                    "|" + ex.GetSimplifiedStackTrace());
                return (SolRtnCode)ReturnCode.SOLCLIENT_FAIL;
            }
        }

        /// <summary>
        /// Byte-array form of the request. response stays null unless the code is OK. The reply
        /// message is disposed after its BinaryAttachment is read, and timeout is passed through in
        /// milliseconds.
        /// </summary>
        public SolRtnCode SendRequest(SolaceTopic topic, byte[] request, out byte[] response, bool persistent = true, int timeout = 10000)
        {
            response = null;
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                ITopic t = ContextFactory.Instance.CreateTopic(topic);
                msg.Destination = t;
                msg.DeliveryMode = persistent ? MessageDeliveryMode.Persistent : MessageDeliveryMode.Direct;
                msg.BinaryAttachment = request;
                IMessage resMsg = null;
                ReturnCode rtn = (ReturnCode)SendRequest(msg, out resMsg, timeout);
                if (rtn == ReturnCode.SOLCLIENT_OK)
                {
                    response = resMsg.BinaryAttachment;
                }
                if (resMsg != null) resMsg.Dispose();
                InfoLog("SendRequest ReturnCode = " + rtn);
                return (SolRtnCode)rtn;
            }
        }

        /// <summary>
        /// Order matters: ReplyTo is set and the response topic subscribed and registered before
        /// the blocking Session.SendRequest. This lets HandleRequestMessage recognise traffic on
        /// that topic while the request waits. Afterwards the entry is removed and the topic
        /// unsubscribed.
        /// </summary>
        public SolRtnCode SendRequest(IMessage requestMsg, out IMessage response, int timeout = 10000)
        {
            InfoLog(nameof(SendRequest));
            response = null;
            if (!SessionConnected)
            {
                InfoLog(String.Format("SendRequest ReturnCode = {0}", ReturnCode.SOLCLIENT_NOT_READY));
                return (SolRtnCode)ReturnCode.SOLCLIENT_NOT_READY;
            }
            // Called outside the try, so the catch block always has a topic to clean up.
            SolaceTopic responseTopic = this.GenerateResponseTopic();

            try
            {
                requestMsg.ReplyTo = ContextFactory.Instance.CreateTopic(responseTopic);

                SubscribeTopic(responseTopic);
                lock (_requestingLocker)
                {
                    // Dictionary.Add throws if this response topic is already registered. The
                    // catch then cleans up and returns SOLCLIENT_FAIL.
                    _requestingTopics.Add(responseTopic, requestMsg);
                }

                ReturnCode rtn = this.Session.SendRequest(requestMsg, out response, timeout);
                lock (_requestingLocker)
                {
                    _requestingTopics.Remove(responseTopic);
                }

                UnSubscribeTopic(responseTopic);
                InfoLog("SendRequest ReturnCode = " + rtn);
                return (SolRtnCode)rtn;
            }
            catch (Exception ex)
            {
                // On failure, the registration and subscription are undone as far as possible.
                // Errors during this cleanup are swallowed so the original error is the one
                // logged.
                try
                {
                    lock (_requestingLocker)
                    {
                        if (_requestingTopics.ContainsKey(responseTopic))
                        {
                            _requestingTopics.Remove(responseTopic);
                        }
                    }
                    UnSubscribeTopic(responseTopic);
                }
                catch { }
                ErrorLog("SendRequest -Error:" + ex.Message);
                return (SolRtnCode)ReturnCode.SOLCLIENT_FAIL;
            }
        }

        /// <summary>
        /// target is the request being answered. The reply body is wrapped in a new message,
        /// disposed once SendReply returns.
        /// </summary>
        public SolRtnCode SendReply(IMessage target, byte[] replyData, bool persistent = true)
        {
            if (!SessionConnected)
            {
                InfoLog(String.Format("SendReply ReturnCode = {0}", ReturnCode.SOLCLIENT_NOT_READY));
                return (SolRtnCode)ReturnCode.SOLCLIENT_NOT_READY;
            }

            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                msg.DeliveryMode = persistent ? MessageDeliveryMode.Persistent : MessageDeliveryMode.Direct;
                msg.BinaryAttachment = replyData;
                return SendReply(target, msg);
            }
        }

        /// <summary>
        /// The library addresses the reply from target, so reply needs no destination of its own.
        /// </summary>
        public SolRtnCode SendReply(IMessage target, IMessage reply)
        {
            if (!SessionConnected)
            {
                InfoLog(String.Format("SendReply ReturnCode = {0}", ReturnCode.SOLCLIENT_NOT_READY));
                return (SolRtnCode)ReturnCode.SOLCLIENT_NOT_READY;
            }
            try
            {
                ReturnCode rtn = this.Session.SendReply(target, reply);
                InfoLog("SendReply ReturnCode = " + rtn);
                return (SolRtnCode)rtn;
            }
            catch (Exception ex)
            {
                ErrorLog("SendReply Error = " + ex.Message);
                return (SolRtnCode)ReturnCode.SOLCLIENT_FAIL;
            }
        }

        /// <summary>
        /// Builds and disposes a one-off message for the topic. persistent chooses Persistent
        /// rather than Direct delivery.
        /// </summary>
        public SolRtnCode Publish(SolaceTopic topic, byte[] msg, bool persistent = true)
        {
            using (IMessage m = ContextFactory.Instance.CreateMessage())
            {
                ITopic t = ContextFactory.Instance.CreateTopic(topic);
                m.Destination = t;
                m.DeliveryMode = persistent ? MessageDeliveryMode.Persistent : MessageDeliveryMode.Direct;
                m.BinaryAttachment = msg;
                return Publish(m);
            }
        }

        /// <summary>
        /// Sends through the current session. The caller keeps ownership of data.
        /// </summary>
        public SolRtnCode Publish(IMessage data)
        {
            if (!SessionConnected)
            {
                InfoLog(String.Format("Publish ReturnCode = {0}", ReturnCode.SOLCLIENT_NOT_READY));
                return (SolRtnCode)ReturnCode.SOLCLIENT_NOT_READY;
            }
            try
            {
                ReturnCode rtn = this.Session.Send(data);
                InfoLog("Publish ReturnCode = " + rtn);
                return (SolRtnCode)rtn;
            }
            catch (Exception ex)
            {
                ErrorLog("Publish Error = " + ex.Message);
                return (SolRtnCode)ReturnCode.SOLCLIENT_FAIL;
            }
        }

        /// <summary>
        /// Repeats full passes over a copy of the recorded subscriptions, pausing 100 ms between
        /// passes, until one pass has no errors. There is no attempt limit, so the loop runs until
        /// that succeeds or the thread is aborted.
        /// </summary>
        public void ProcessReSubscribe()
        {
            InfoLog("ProcessReSubscribe");
            bool hasSubErr = false;
            do
            {
                hasSubErr = false;
                // Iterates a copy of the dictionary taken under _subscriptionLocker, so a
                // concurrent SubscribeTopic or UnSubscribeTopic cannot break the enumeration.
                List<KeyValuePair<SolaceTopic, ISubscription>> subs;
                lock (_subscriptionLocker)
                    subs = _subscribedTopics.ToList();
                foreach (var sub in subs)
                {
                    InfoLog(string.Format("reSub:{0}", sub));
                    try
                    {
                        // A failed unsubscribe is flagged, but the subscribe below still runs for
                        // the same topic.
                        ReturnCode rtn = this.Session.Unsubscribe(sub.Value, true);
                        if (rtn != ReturnCode.SOLCLIENT_OK)
                        {
                            hasSubErr = true;
                            InfoLog("ReSubFailed:Rtn=" + rtn);
                        }
                        rtn = this.Session.Subscribe(sub.Value, true);
                        if (rtn != ReturnCode.SOLCLIENT_OK)
                        {
                            hasSubErr = true;
                            InfoLog("ReSubFailed:Rtn=" + rtn);
                        }
                    }
                    catch (Exception ex)
                    {
                        hasSubErr = true;
                        InfoLog("ReSubError:Rtn=" + ex.Message);
                    }
                }
                if (hasSubErr)
                {
                    Thread.Sleep(100);
                }
                else break;
            } while (true);
        }

        /// <summary>
        /// Calls Connect until it returns OK or ReconnectCount attempts have failed. On success it
        /// replays subscriptions on this same thread. On exhaustion it raises OnCriticalDisconnect
        /// and disposes the messenger, and no replay happens.
        /// </summary>
        public void ProcessReConnect()
        {
            WarnLog(nameof(this.ProcessReConnect));
            int retry = 0;
            do
            {
                WarnLog("TryReconnect");
                var rtn = Connect();
                if (rtn == (SolRtnCode)ReturnCode.SOLCLIENT_OK)
                {
                    break;
                }
                if (retry >= ReconnectCount - 1)
                {
                    this.OnCriticalDisconnect?.Invoke(this);
                    this.Dispose();
                    return;
                }
                Thread.Sleep(ReconnectIntervalt);
                retry++;
            } while (true);

            ProcessReSubscribe();
        }

        /// <summary>
        /// Reads six stores: Root, AuthRoot and CertificateAuthority under both CurrentUser and
        /// LocalMachine. A certificate present in several stores is added once per store. A store
        /// that fails to open is reported on the console, not through OnLog.
        /// </summary>
        public X509CertificateCollection GetAllCertificates()
        {
            X509CertificateCollection certCollection = new X509CertificateCollection();

            StoreLocation[] locations = { StoreLocation.CurrentUser, StoreLocation.LocalMachine };
            StoreName[] storeNames = { StoreName.Root, StoreName.AuthRoot, StoreName.CertificateAuthority };

            foreach (var location in locations)
            {
                foreach (var storeName in storeNames)
                {
                    X509Store store = new X509Store(storeName, location);
                    try
                    {
                        store.Open(OpenFlags.ReadOnly);
                        certCollection.AddRange(store.Certificates);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Failed to open store {storeName} at location {location}: {ex.Message}");
                    }
                    finally
                    {
                        // Closes each store whether or not Open and the copy succeeded.
                        store.Close();
                    }
                }
            }

            return certCollection;
        }

        /// <summary>
        /// The three log helpers send nothing when OnLog has no handler.
        /// </summary>
        public void InfoLog(string msg)
        {
            OnLog?.Invoke(LogLevel.Info, msg);
        }

        public void WarnLog(string msg)
        {
            OnLog?.Invoke(LogLevel.Warn, msg);
        }

        public void ErrorLog(string msg)
        {
            OnLog?.Invoke(LogLevel.Error, msg);
        }
        #endregion

        #region ==== Event ====
        public event LogEvent OnLog;
        /// <summary>
        /// Receives every session event, including those that HandleSessionEvent then turns into
        /// re-subscribe or reconnect work.
        /// </summary>
        public event EventHandler<SessionEventArgs> OnSolaceSessionEvent;
        public event ReceiveEventHandler<SolaceReceivePackage> OnReceive;
        #endregion
    }

    /// <summary>
    /// Every convenience property reads through OriginalArgs, so a default instance throws
    /// NullReferenceException on access. ResponseTopic also throws when the message has no ReplyTo.
    /// </summary>
    public struct SolaceReceivePackage : ISolaceRecvPackage
    {
        private object _ref;
        private SolaceMessenger _receiver;
        public MessageEventArgs OriginalArgs;
        public string TopicName { get { return OriginalArgs.Message.Destination.Name; } }
        public IMessage Message { get { return OriginalArgs.Message; } }
        public byte[] BinaryAttachment { get { return this.Message.BinaryAttachment; } }
        public string ResponseTopic { get { return this.Message.ReplyTo.Name; } }
        /// <summary>
        /// Holds the sender object the library passed to HandleRequestMessage.
        /// </summary>
        public object Source { get { return _ref; } set { _ref = value; } }
        public SolaceMessenger Receiver { get { return _receiver; } set { _receiver = value; } }
    }
}
