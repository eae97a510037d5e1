/*
 * Tests exercise the AlarmManager of a BaseSetting that is stored under a registry key used by one
 * test only. Each test enables a group or account alarm, sets its limit, and calls CheckOrder with
 * successive trade IDs. The return value, the messages raised through OnAlarmMsg, and
 * AlarmSetting.AlarmCount show whether an alarm was raised. FuseValue decides whether that alarm
 * also refuses the order.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Setting;
using Core.Setting.Alarm;
using Xunit;

namespace SettingTests
{
    public class AlarmManagerTests
    {
        // The order group allows one order: the second passes the limit, raises OnAlarmMsg and,
        // with FuseValue 1, closes ordering.
        [Fact]
        public void CheckOrder_CountPassesLimit_RaisesAlarmAndRefuses()
        {
            using (var reg = new TestRegistryKey())
            {
                using (var setting = new BaseSetting(SettingType.Future, MCKind.Obbera, "測試", reg.Path, ""))
                {
                    AlarmManager manager = setting.AlarmManager;
                    // A new setting has exactly one group alarm, for the group "Default".
                    OrderAlarmInfo groupAlarm = manager.GetCurrentOrderAlarm(new[] { "Default" }).Single();
                    groupAlarm.Enable = true;
                    groupAlarm.OrderLimit = 1;
                    var messages = new List<string>();
                    manager.OnAlarmMsg += (tradeId, accts, set, orderAlarm, accountAlarms, msg) => messages.Add(msg);

                    // One order against OrderLimit 1 stays within the limit, so it is accepted and
                    // nothing is raised.
                    Assert.True(manager.CheckOrder(1, "Default", new[] { "9A95-1234567" }, 1));
                    Assert.Empty(messages);

                    // The second order passes the limit: it is refused, one message naming the
                    // group is raised, and AlarmCount becomes 1.
                    Assert.False(manager.CheckOrder(2, "Default", new[] { "9A95-1234567" }, 1));
                    Assert.Single(messages);
                    Assert.Contains("Default", messages[0]);
                    Assert.Equal(1u, setting.AlarmSetting.AlarmCount);
                    // Once the fuse has been reached, later orders stay refused.
                    Assert.False(manager.CheckOrder(3, "Default", new[] { "9A95-1234567" }, 1));
                }
            }
        }

        // FuseValue 0 never closes ordering, however many alarms were raised.
        [Fact]
        public void CheckOrder_FuseValueZero_NeverRefuses()
        {
            using (var reg = new TestRegistryKey())
            {
                using (var setting = new BaseSetting(SettingType.Future, MCKind.Obbera, "測試", reg.Path, ""))
                {
                    // The fuse is set to 0 before any alarm is raised.
                    setting.AlarmSetting.FuseValue = 0;
                    AccountAlarmInfo accountAlarm = setting.AlarmManager.GetCurrentAccountAlarm(new[] { "9A95-1234567" }).Single();
                    accountAlarm.Enable = true;
                    accountAlarm.QtyLimit = 1;

                    // A quantity of 5 against QtyLimit 1 raises an alarm, so AlarmCount is 1, yet
                    // with fuse 0 the order is still accepted.
                    Assert.True(setting.AlarmManager.CheckOrder(1, "Default", new[] { "9A95-1234567" }, 5));
                    Assert.Equal(1u, setting.AlarmSetting.AlarmCount);
                }
            }
        }
    }
}
