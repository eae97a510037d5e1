/*
 * Checks how the BelveLiaAPI singleton behaves when its cloud services cannot be reached. It is
 * initialised with a throwaway registry key and callbacks that record what they see, and given
 * both passwords with app sending turned on. The test then checks the ServicesLogin result, the
 * sequence of login-step callbacks, and the connector, publish and notification calls that follow.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.BelveLia;
using Core.BelveLia.Enums;
using SettingTests;
using Xunit;

namespace AppServiceTests
{
    public class BelveLiaAPITests
    {
        // The cloud services do not answer: the sign-in fails, grants no permission, and the app
        // connector stays off, so nothing is published or pushed to the app.
        [Fact]
        public void ServicesLogin_ServiceUnreachable_FailsAndConnectorStaysOff()
        {
            using (var reg = new TestRegistryKey())
            {
                var loginSteps = new List<bool>();
                bool permissionsUpdated = false, connectorInited = false;
                // The callbacks are positional. Only the permission update, the connector init and
                // the last one (login steps) record anything; the rest do nothing.
                var callbacks = new BelveLiaAPI.BelveLiaAPICallbackContainer(
                    msg => { }, msg => { }, msg => { },
                    (web, strategy, force) => permissionsUpdated = true,
                    limit => { }, () => { },
                    () => connectorInited = true,
                    msg => { },
                    (topic, json) => "",
                    loginSteps.Add);
                BelveLiaAPI api = BelveLiaAPI.Instance;
                api.Initialize(MCKind.Profession, callbacks, reg.Path);
                api.SetServicesAccount("user", "pwd");
                api.SetRemotePwd("remote");
                api.SendApp = true;

                var result = api.ServicesLogin(true);

                Assert.False(result.Success);
                Assert.False(string.IsNullOrEmpty(result.Msg));
                // The login-step callback must fire exactly twice, first with true and then with
                // false.
                Assert.Equal(new[] { true, false }, loginSteps);
                Assert.False(permissionsUpdated);
                // Because UserGuid stays null, the topic built on the publish call is
                // "/device/Data/Order": C# concatenates null as an empty string.
                Assert.Null(api.UserGuid);

                api.InitAppConnector();
                Assert.False(connectorInited);
                api.PublishAppData(api.UserGuid + "/device/Data/Order", "{}", out string err);
                Assert.False(string.IsNullOrEmpty(err));
                // Gives false even though SendApp was set to true.
                Assert.False(api.SendAPPNotification(EAPPNotificationType.Info, "測試"));
            }
        }
    }
}
