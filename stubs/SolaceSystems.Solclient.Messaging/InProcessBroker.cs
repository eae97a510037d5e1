// Stand-in for the Solace message router that the Solace client library connects to: one broker per
// process. Each published message goes, as its own copy, to every connected session holding a
// subscription that matches its topic (AlveNia.Net SolaceTopic rules), and is handed to the
// session's message handler on its context's thread. A reply that a session's SendRequest waits for
// goes to that call instead of the handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolaceSystems.Solclient.Messaging
{
    internal class Topic : ITopic
    {
        public Topic(string name) { Name = name; }
        public string Name { get; private set; }
    }

    internal class Message : IMessage
    {
        public ITopic Destination { get; set; }
        public ITopic ReplyTo { get; set; }
        public MessageDeliveryMode DeliveryMode { get; set; }
        public byte[] BinaryAttachment { get; set; }
        public bool IsReplyMessage { get; set; }

        public Message Copy()
        {
            return (Message)MemberwiseClone();
        }

        public void Dispose() { }
    }

    internal static class InProcessBroker
    {
        private static readonly List<Session> _sessions = new List<Session>();

        public static void Add(Session session) { lock (_sessions) _sessions.Add(session); }

        public static void Remove(Session session) { lock (_sessions) _sessions.Remove(session); }

        public static void Publish(Message message)
        {
            Session[] sessions;
            lock (_sessions) sessions = _sessions.ToArray();
            foreach (Session session in sessions)
            {
                if (session.IsSubscribed(message.Destination.Name))
                    session.Post(message.Copy());
            }
        }

        // SolaceTopic's rule: level by level, equal names or "*" on either side use up one level on
        // both, and both must end together; ">" on either side takes all that follows.
        public static bool Matches(string subscription, string topic)
        {
            // Unlike a Solace router, a level such as "ab*" matches only itself here, not any
            // level starting with "ab"; and "*" or ">" in the published topic also act as
            // wildcards, where Solace reads them literally.
            string[] l = subscription.Split('/'), r = topic.Split('/');
            for (int i = 0; ; i++)
            {
                if (l[i] != r[i] && l[i] != "*" && r[i] != "*")
                    return l[i] == ">" || r[i] == ">";
                if (i + 1 == l.Length || i + 1 == r.Length)
                    return l.Length == r.Length;
            }
        }
    }

    internal class Context : IContext
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        public Context()
        {
            new Thread(() => { foreach (Action work in _work.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
        }

        public void Post(Action work)
        {
            try { _work.Add(work); }
            catch (InvalidOperationException) { } // the context is disposed
        }

        /// <summary>
        /// The properties, such as host and credentials, are ignored here, whereas a Solace session
        /// uses them to reach a router; every session joins the one in-process broker instead.
        /// </summary>
        public ISession CreateSession(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler,
            EventHandler<SessionEventArgs> sessionEventHandler)
        {
            // The in-process broker never drops a session, so no session events are raised.
            return new Session(this, messageHandler);
        }

        public void Dispose() { _work.CompleteAdding(); }
    }

    internal class Session : ISession
    {
        private readonly Context _context;
        private readonly EventHandler<MessageEventArgs> _messageHandler;
        private readonly List<string> _subscriptions = new List<string>();
        private readonly Dictionary<string, TaskCompletionSource<IMessage>> _requests = new Dictionary<string, TaskCompletionSource<IMessage>>();
        private bool _connected, _disposed;

        public Session(Context context, EventHandler<MessageEventArgs> messageHandler)
        {
            _context = context;
            _messageHandler = messageHandler;
        }

        public ReturnCode Connect()
        {
            if (_disposed) throw new OperationErrorException("Session is disposed");
            if (!_connected) InProcessBroker.Add(this);
            _connected = true;
            return ReturnCode.SOLCLIENT_OK;
        }

        public void Disconnect()
        {
            InProcessBroker.Remove(this);
            _connected = false;
        }

        public void Dispose()
        {
            Disconnect();
            _disposed = true;
        }

        public ReturnCode Subscribe(ISubscription subscription, bool waitForConfirm)
        {
            if (!_connected) return ReturnCode.SOLCLIENT_NOT_READY;
            // waitForConfirm is ignored because the subscription takes effect at once; in Solace,
            // true blocks until the router confirms it.
            lock (_subscriptions) _subscriptions.Add(((ITopic)subscription).Name);
            return ReturnCode.SOLCLIENT_OK;
        }

        public ReturnCode Unsubscribe(ISubscription subscription, bool waitForConfirm)
        {
            if (!_connected) return ReturnCode.SOLCLIENT_NOT_READY;
            lock (_subscriptions) _subscriptions.Remove(((ITopic)subscription).Name);
            return ReturnCode.SOLCLIENT_OK;
        }

        public bool IsSubscribed(string topic)
        {
            lock (_subscriptions) return _subscriptions.Any(s => InProcessBroker.Matches(s, topic));
        }

        public ReturnCode Send(IMessage message)
        {
            if (!_connected) return ReturnCode.SOLCLIENT_NOT_READY;
            InProcessBroker.Publish((Message)message);
            return ReturnCode.SOLCLIENT_OK;
        }

        public ReturnCode SendRequest(IMessage request, out IMessage reply, int timeout)
        {
            reply = null;
            var waiter = new TaskCompletionSource<IMessage>();
            lock (_requests) _requests[request.ReplyTo.Name] = waiter;
            try
            {
                ReturnCode rtn = Send(request);
                if (rtn != ReturnCode.SOLCLIENT_OK) return rtn;
                if (!waiter.Task.Wait(timeout)) return ReturnCode.SOLCLIENT_INCOMPLETE;
                reply = waiter.Task.Result;
                return ReturnCode.SOLCLIENT_OK;
            }
            finally
            {
                lock (_requests) _requests.Remove(request.ReplyTo.Name);
            }
        }

        public ReturnCode SendReply(IMessage request, IMessage reply)
        {
            var message = (Message)reply;
            message.Destination = request.ReplyTo;
            message.IsReplyMessage = true;
            return Send(message);
        }

        public void Post(Message message)
        {
            _context.Post(() => Receive(message));
        }

        private void Receive(Message message)
        {
            TaskCompletionSource<IMessage> waiter = null;
            if (message.IsReplyMessage)
                lock (_requests) _requests.TryGetValue(message.Destination.Name, out waiter);
            if (waiter != null)
                waiter.TrySetResult(message);
            else
                _messageHandler?.Invoke(this, new MessageEventArgs(message));
        }
    }
}
