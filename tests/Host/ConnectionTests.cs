using System;
using System.Linq;
using ATPluginInterface;
using Tests.Broker;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// Initialize and Connect through each brand's ImplMCTP: the connection states reach the host.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class ConnectionTests : IClassFixture<TestCertificate>
    {
        // The licence server refuses the broker's verification: the host is told Connecting, then
        // Disconnected (the broker's line closed, then the refusal), and the plug-in stays unconnected.
        [Fact]
        public void Connect_VerificationRefused_HostToldDisconnected()
        {
            using (var session = new HostSession())
            {
                ((MTPA_ITradingPlugin)session.Plugin).Connect(null);

                Assert.Equal(MTPA_ConnectionState.eMTPA_CS_Connecting, HostSession.Wait(session.Host.States, s => true).Item1);
                HostSession.Wait(session.Host.States, s => s.Item1 == MTPA_ConnectionState.eMTPA_CS_Disconnected && s.Item2.Contains("下單機驗證失敗"));
                Assert.DoesNotContain(session.Host.States, s => s.Item1 == MTPA_ConnectionState.eMTPA_CS_Connected);
                Assert.False(((MTPA_ITradingPlugin)session.Plugin).IsConnected);
            }
        }

        // The YF brand with no broker connection set: the host is told Connecting, then
        // Disconnected with the reason.
        [Fact]
        public void YF_ConnectWithoutConnectionSet_HostToldDisconnected()
        {
            using (var session = new HostSession(yf: true, broker: false))
            {
                ((MTPA_ITradingPlugin)session.Plugin).Connect(null);

                Assert.Equal(MTPA_ConnectionState.eMTPA_CS_Connecting, HostSession.Wait(session.Host.States, s => true).Item1);
                Assert.Equal(Tuple.Create(MTPA_ConnectionState.eMTPA_CS_Disconnected, "無設定連線"), HostSession.Wait(session.Host.States, s => true));
            }
        }

        // Behind a passed verification the host is told Connected and gets the broker's account.
        [Fact]
        public void ConnectBehindVerification_HostToldConnected_AccountListed()
        {
            using (var session = new HostSession())
            {
                session.ConnectBehindVerification();

                Assert.True(((MTPA_ITradingPlugin)session.Plugin).IsConnected);
                Assert.Equal(new[] { HostSession.ACCOUNT }, ((MTPA_ITradingPluginInfo2)session.Plugin).Accounts);
            }
        }
    }
}
