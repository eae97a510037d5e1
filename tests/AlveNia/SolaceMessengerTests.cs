/*
 * Tests SolaceMessenger against the stub broker with two connected messengers each time. The first
 * test publishes on a concrete topic and checks that a wildcard subscriber receives the topic name
 * and payload. The second sends a request that a wildcard subscriber answers through the package's
 * receiver, and checks the response bytes.
 */
using AlveNia.Net;
using AlveNia.Net.Native;
using System.Collections.Concurrent;
using System.Text;
using Xunit;

namespace AlveNiaTests
{
    public class SolaceMessengerTests
    {
        /// <summary>
        /// Each call builds a separate messenger, and the test fails at once unless Connect returns
        /// OK.
        /// </summary>
        private static SolaceMessenger Connected()
        {
            var messenger = new SolaceMessenger("localhost", "vpn", "user", "pwd");
            Assert.Equal(SolRtnCode.SOLCLIENT_OK, messenger.Connect());
            return messenger;
        }

        [Fact]
        public void Publish_ReachesWildcardSubscriber_WithContent()
        {
            using (var subscriber = Connected())
            using (var publisher = Connected())
            {
                var received = new BlockingCollection<SolaceReceivePackage>();
                // The handler may run on another thread, so packages are queued and the test waits
                // for them rather than reading a field.
                subscriber.OnReceive += p => received.Add(p);
                // In Solace syntax '*' matches one whole level, so "quote/TXF/tick" matches this
                // subscription.
                Assert.Equal(SolRtnCode.SOLCLIENT_OK, subscriber.SubscribeTopic("quote/*/tick"));

                Assert.Equal(SolRtnCode.SOLCLIENT_OK, publisher.Publish("quote/TXF/tick", Encoding.UTF8.GetBytes("101.5")));

                // Waits up to 5000 ms for the handler to queue the package, so the test does not
                // depend on delivery finishing inside Publish.
                Assert.True(received.TryTake(out SolaceReceivePackage package, 5000));
                Assert.Equal("quote/TXF/tick", package.TopicName);
                Assert.Equal("101.5", Encoding.UTF8.GetString(package.BinaryAttachment));
            }
        }

        [Fact]
        public void SendRequest_IsAnsweredOnItsReplyTopic()
        {
            using (var responder = Connected())
            using (var requester = Connected())
            {
                // Replies through p.Receiver, the messenger that got the request, so that "hi"
                // comes back as "echo:hi".
                responder.OnReceive += p => p.Receiver.SendReply(p.Message,
                    Encoding.UTF8.GetBytes("echo:" + Encoding.UTF8.GetString(p.BinaryAttachment)));
                // '>' matches one or more trailing levels, so "svc/echo/1" reaches this responder.
                responder.SubscribeTopic("svc/>");

                SolRtnCode rtn = requester.SendRequest("svc/echo/1", Encoding.UTF8.GetBytes("hi"), out byte[] response, timeout: 5000);

                Assert.Equal(SolRtnCode.SOLCLIENT_OK, rtn);
                Assert.Equal("echo:hi", Encoding.UTF8.GetString(response));
                // Nothing is left subscribed on the requester after the request.
                Assert.Empty(requester.SubscribedTopics);
            }
        }
    }
}
