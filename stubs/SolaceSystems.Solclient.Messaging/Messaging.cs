// Stand-in for the Solace messaging client library (SolaceSystems.Solclient.Messaging): the types
// and members that AlveNia.Net.Native.SolaceMessenger calls. Sessions connect to one in-process
// broker (InProcessBroker.cs) instead of a Solace message router.
using System;
using System.Security.Cryptography.X509Certificates;

namespace SolaceSystems.Solclient.Messaging
{
    // Values as the AlveNia.Net SolRtnCode that the callers cast them to.
    public enum ReturnCode
    {
        SOLCLIENT_OK = 0,
        SOLCLIENT_NOT_READY = 3,
        SOLCLIENT_INCOMPLETE = 7,
        SOLCLIENT_FAIL = -1
    }

    public enum SolLogLevel { Warning }

    public enum MessageDeliveryMode { Direct, Persistent }

    public enum SessionEvent { Reconnecting, Reconnected, DownError }

    public class ContextFactoryProperties
    {
        public SolLogLevel SolClientLogLevel { get; set; }
    }

    public class ContextProperties
    {
    }

    public class SessionProperties
    {
        public string Host { get; set; }
        public string VPNName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int ReconnectRetries { get; set; }
        public X509CertificateCollection SSLTrustStore { get; set; }
    }

    public interface ISubscription
    {
    }

    public interface ITopic : ISubscription
    {
        string Name { get; }
    }

    public interface IMessage : IDisposable
    {
        ITopic Destination { get; set; }
        ITopic ReplyTo { get; set; }
        MessageDeliveryMode DeliveryMode { get; set; }
        byte[] BinaryAttachment { get; set; }
        bool IsReplyMessage { get; }
    }

    public interface ISession : IDisposable
    {
        ReturnCode Connect();
        void Disconnect();
        ReturnCode Subscribe(ISubscription subscription, bool waitForConfirm);
        ReturnCode Unsubscribe(ISubscription subscription, bool waitForConfirm);
        ReturnCode Send(IMessage message);
        ReturnCode SendRequest(IMessage request, out IMessage reply, int timeout);
        ReturnCode SendReply(IMessage request, IMessage reply);
    }

    public interface IContext : IDisposable
    {
        ISession CreateSession(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler,
            EventHandler<SessionEventArgs> sessionEventHandler);
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(IMessage message) { Message = message; }
        public IMessage Message { get; private set; }
    }

    public class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(SessionEvent sessionEvent) { Event = sessionEvent; }
        public SessionEvent Event { get; private set; }
    }

    public class SDKErrorInfo
    {
        public SDKErrorInfo(string errorStr) { ErrorStr = errorStr; }
        public string ErrorStr { get; private set; }
    }

    public class OperationErrorException : Exception
    {
        public OperationErrorException(string errorStr) : base(errorStr) { ErrorInfo = new SDKErrorInfo(errorStr); }
        public SDKErrorInfo ErrorInfo { get; private set; }
    }

    public class ContextFactory
    {
        public static ContextFactory Instance { get; } = new ContextFactory();

        private bool _inited;

        /// <summary>
        /// This stub ignores the properties, including SolClientLogLevel, and only marks the
        /// factory as initialised, whereas the Solace library applies the log level it is given.
        /// </summary>
        public void Init(ContextFactoryProperties properties) { _inited = true; }

        public void Cleanup() { _inited = false; }

        /// <summary>
        /// The properties and contextEventHandler are ignored by this stub; it only checks that
        /// Init ran more recently than Cleanup.
        /// </summary>
        public IContext CreateContext(ContextProperties properties, EventHandler<EventArgs> contextEventHandler)
        {
            if (!_inited) throw new OperationErrorException("ContextFactory is not initialised");
            return new Context();
        }

        public ITopic CreateTopic(string name) { return new Topic(name); }

        public IMessage CreateMessage() { return new Message(); }
    }
}
