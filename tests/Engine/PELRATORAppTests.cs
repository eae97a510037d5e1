using System.Reflection;
using System.Text;
using AlveNia.Net;
using AlveNia.Net.Native;
using Core.BelveLia;
using Core.BelveLia.Models;
using Core.Strategy;
using Tests.Broker;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// The app's requests over the message router, answered by the order engine once the user is
    /// signed in to the cloud services.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class PELRATORAppTests : IClassFixture<TestCertificate>
    {
        private const string GUID = "user-guid-1";

        // Signed in (as a successful sign-in answer leaves the service: the user's router and
        // the app permission granted), the app signs on with its device and asks for the
        // connection states: the answer lists the connected broker.
        [Fact]
        public void AppRequestOnTheUsersTopic_IsAnswered()
        {
            using (var session = new EngineSession())
            {
                session.StartBehindVerification();
                BelveLiaAPI api = session.Engine.BelveLiaAPI;
                api.SendApp = true;
                api.SetRemotePwd("remote");
                FieldInfo login = typeof(BelveLiaAPI).GetField("_login", BindingFlags.NonPublic | BindingFlags.Instance);
                var callbacks = (BelveLiaAPI.BelveLiaAPICallbackContainer)typeof(BelveLiaAPI).GetField("_callbacks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
                login.SetValue(api, new ServicesLoginData { userGuid = GUID, host = "router.example", vpn = "vpn", webApi = true });
                try
                {
                    callbacks.OnPermissionsUpdate(new PermissionState { Enable = true }, new PermissionState(), false);

                    using (var app = new SolaceMessenger("router.example", "vpn", GUID, "remote"))
                    {
                        Assert.Equal(SolRtnCode.SOLCLIENT_OK, app.Connect());
                        Assert.Equal(SolRtnCode.SOLCLIENT_OK, app.SendRequest(GUID + "/signon", Encoding.UTF8.GetBytes("{\"token\":\"dev1\"}"), out byte[] signOn, timeout: 5000));
                        Assert.Contains("\"rspCode\":\"0\"", Encoding.UTF8.GetString(signOn));

                        Assert.Equal(SolRtnCode.SOLCLIENT_OK, app.SendRequest(GUID + "/dev1/Query", Encoding.UTF8.GetBytes("{\"term\":\"ConnectState\"}"), out byte[] answer, timeout: 5000));

                        string json = Encoding.UTF8.GetString(answer);
                        Assert.Contains("\"idx\":\"FentaVio_" + TestCertificate.USER + "\"", json);
                        Assert.Contains("\"state\":1", json);
                    }
                }
                finally
                {
                    // Signed out again: the permission withdrawn and the connector off.
                    login.SetValue(api, null);
                    callbacks.OnPermissionsUpdate(new PermissionState(), new PermissionState(), false);
                    api.CurrentDeviceID = null;
                }
            }
        }
    }
}
