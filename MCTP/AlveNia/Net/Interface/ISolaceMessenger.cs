/*
 * Contract for a messenger that connects, subscribes to topics, publishes, and does request/reply;
 * it raises received packages and log messages as events. A received package exposes its topic,
 * the reply topic and the raw payload.
 */
using AlveNia.Net.Events;
using System;
using System.Collections.Generic;

namespace AlveNia.Net.Interface
{
    public interface ISolaceRecvPackage
    {
        string TopicName { get; }
        string ResponseTopic { get; }
        byte[] BinaryAttachment { get; }
        object Source { get; set; }
    }

    public interface ISolaceMessenger<MsgObjectType, RecvPackageType>: IDisposable
    {
        event LogEvent OnLog;
        event ReceiveEventHandler<RecvPackageType> OnReceive;
        List<SolaceTopic> SubscribedTopics { get; }
        SolRtnCode Connect();
        SolRtnCode SubscribeTopic(SolaceTopic topic);
        SolRtnCode UnSubscribeTopic(SolaceTopic topic);
        /// <summary>
        /// Blocks for a reply and returns it through response; timeout defaults to 10000 and
        /// persistent defaults to true.
        /// </summary>
        SolRtnCode SendRequest(SolaceTopic topic, byte[] request, out byte[] response, bool persistent=true, int timeout = 10000);
        SolRtnCode SendReply(MsgObjectType target, byte[] replyData, bool persistent = true);
        SolRtnCode Publish(SolaceTopic topic, byte[] msg, bool persistent = true);
    }
}
