/*
 * Tests write settings through one SettingList and read them through another in the same test-only
 * registry key, as the order engine creates them. They also check that broker disconnect times
 * saved with the Stock setting reach the Future setting. Finally they check how
 * SettingList.GetOrderSetting resolves a group name and a symbol: symbol first, then the group's
 * default, then nothing.
 */
using Core;
using Core.PELRATOR;
using Core.PELRATOR.SettingList;
using Core.Setting;
using Core.Setting.BrokerConnect;
using Core.Setting.OrderGroupList;
using Microsoft.Win32;
using Xunit;

namespace SettingTests
{
    public class SettingRegistryTests
    {
        // A first start writes the defaults into the module's key; edited values saved there
        // come back equal in a setting loaded afresh, as the order engine creates it.
        [Fact]
        public void Setting_SavedToRegistry_LoadsBackEqual()
        {
            using (var reg = new TestRegistryKey())
            {
                // Two separate lists are used so that the second setting is built from the
                // registry, not from the first list's objects.
                using (var list = new SettingList())
                using (var list2 = new SettingList())
                {
                    BaseSetting first = list.CreateSetting(ETradeModule.Future, MCKind.Obbera, "測試", reg.Path, @"C:\Log\").Base;
                    // A first start writes defaults, for example CheckOrderDisconnect as "1".
                    using (var key = Registry.CurrentUser.OpenSubKey(reg.Path + @"\Future\Common"))
                        Assert.Equal("1", key.GetValue("CheckOrderDisconnect"));
                    // A new module has only the "Default" order group.
                    Assert.Equal(new[] { "Default" }, first.OrderModeNames);

                    first.Common.DisconnectDeny = true;
                    first.Common.WashPriceRange = 12;
                    first.LogPath = "/tmp/mctp-log";
                    first.LogKeepDays = 30;
                    first.WriteWashLog = true;
                    first.AppSetting.AppSend = true;
                    first.EnableClearOrder = true;
                    first.TimeToClearOrder = "13:30:00";
                    var info = new BrokerConnectInformation { Broker = "ObberaBroker", BrokerName = "元大", ID = "A123", Enable = true, Host = "host" };
                    info.TimeJobs.Add(1, "13:50");
                    first.BrokerConnectInformations.Add(info);
                    first.AlarmSetting.FuseValue = 3;
                    first.AlarmSetting.VoicePath = "alarm.wav";
                    // Both saves run before the second list loads, so every value asserted below
                    // must have reached the registry.
                    first.SaveRegistry();
                    first.SaveAlarm();

                    BaseSetting second = list2.CreateSetting(ETradeModule.Future, MCKind.Obbera, "測試", reg.Path, @"C:\Log\").Base;

                    Assert.True(second.Common.DisconnectDeny);
                    Assert.Equal(12, second.Common.WashPriceRange);
                    Assert.Equal("/tmp/mctp-log", second.LogPath);
                    Assert.Equal(30, second.LogKeepDays);
                    Assert.True(second.WriteWashLog);
                    Assert.True(second.AppSetting.AppSend);
                    Assert.True(second.EnableClearOrder);
                    Assert.Equal("13:30:00", second.TimeToClearOrder);
                    Assert.Equal(3u, second.AlarmSetting.FuseValue);
                    Assert.Equal("alarm.wav", second.AlarmSetting.VoicePath);
                    var back = Assert.Single(second.BrokerConnectInformations);
                    // The key is built from Broker and ID joined by '_': "ObberaBroker" + "_" +
                    // "A123".
                    Assert.Equal("ObberaBroker_A123", back.BrokerKey);
                    Assert.True(back.Enable);
                    // The Host given on save comes back as ConnectHost.
                    Assert.Equal("host", back.ConnectHost);
                    // TimeJobs is keyed by an int slot, so slot 1 comes back as "13:50".
                    Assert.Equal("13:50", back.TimeJobs[1]);
                    Assert.True(second.ContainsBroker("ObberaBroker_A123"));
                }
            }
        }

        // Stock and futures connect through the same broker login: the disconnect times saved
        // with one setting reach the other, in memory and in its registry key.
        [Fact]
        public void SyncConnectInformationTimeJobs_SameBroker_OtherSettingGetsTheTimes()
        {
            using (var reg = new TestRegistryKey())
            {
                // This list is not in a using block because it is disposed by hand after the sync,
                // before a new list reads the registry.
                var list = new SettingList();
                BaseSetting stock = list.CreateSetting(ETradeModule.Stock, MCKind.Obbera, "測試", reg.Path, "").Base;
                BaseSetting future = list.CreateSetting(ETradeModule.Future, MCKind.Obbera, "測試", reg.Path, "").Base;
                stock.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "ObberaBroker", ID = "A123", Enable = true });
                future.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "ObberaBroker", ID = "A123", Enable = true });
                // Only the Stock entry gets "05:00" in slot 0; the Future entry matches it by
                // Broker and ID.
                stock.BrokerConnectInformations[0].TimeJobs[0] = "05:00";

                // The Stock setting is the source, and the other setting's matching entry takes
                // its times.
                BaseSetting.SyncConnectInformationTimeJobs(stock);
                list.Dispose();

                // Checked first in memory, on the object that was already loaded.
                Assert.Equal("05:00", future.BrokerConnectInformations[0].TimeJobs[0]);
                using (var reloaded = new SettingList())
                    Assert.Equal("05:00", reloaded.CreateSetting(ETradeModule.Future, MCKind.Obbera, "測試", reg.Path, "").Base.BrokerConnectInformations[0].TimeJobs[0]);
            }
        }

        // The order engine finds a symbol's order setting in the named group, also as the property
        // window names it after its module, falls back to the group's default setting, and finds
        // nothing in a group that does not exist or in another module.
        [Fact]
        public void GetOrderSetting_SymbolThenDefault_UnknownGroupNone()
        {
            using (var reg = new TestRegistryKey())
            using (var list = new SettingList())
            {
                BaseSetting setting = list.CreateSetting(ETradeModule.Future, MCKind.Obbera, "測試", reg.Path, "").Base;
                // FromString replaces the group with a TXF setting (LimitOrder=1) and a default
                // setting that is switched on.
                setting.OrderGroupList["Default"].FromString("MasterSymbol=TXF,SymbolMod=TXF,LimitOrder=1|Default#Y#MasterSymbol=主圖代號,SymbolMod=主圖代號|");

                string groupName = "Default";
                // LimitOrder=1 reads as Market, and found is the Future setting of this list.
                Assert.Equal(LimitOrderType.Market, list.GetOrderSetting(ref groupName, "TXF", out Setting found).LimitOrder);
                Assert.Same(list[ETradeModule.Future], found);
                // MXF has no setting of its own, so the group's default setting is returned.
                Assert.Equal("主圖代號", list.GetOrderSetting(ref groupName, "MXF", out found).MasterSymbol);

                // The module prefix "[期]" resolves in the Future setting, and the ref name is
                // rewritten to the bare "Default"; the "[證]" name of the other module gives null.
                string windowName = "[期]Default", stockName = "[證]Default";
                Assert.NotNull(list.GetOrderSetting(ref windowName, "TXF", out found));
                Assert.Equal("Default", windowName);
                Assert.Null(list.GetOrderSetting(ref stockName, "TXF", out found));

                string missing = "NoSuchGroup";
                // An unknown group gives both a null result and a null found.
                Assert.Null(list.GetOrderSetting(ref missing, "TXF", out found));
                Assert.Null(found);
            }
        }
    }
}
