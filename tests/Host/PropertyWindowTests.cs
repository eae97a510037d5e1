using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ATPluginInterface;
using Core;
using Core.BaseBroker;
using Core.PELRATOR;
using Core.PELRATOR.SettingList;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;
using Tests.Broker;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The brand's property window as the host opens it (MTPA_ITradingPluginPropertiesWindow2) under
    /// Xvfb: the window is filled and saved from a timer.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class PropertyWindowTests : IClassFixture<TestCertificate>
    {
        /// <summary>
        /// The form's controls are private instance fields, read by name.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// ShowProperties hands the saved parameters back through TraderAdditionalParams, which the
        /// test reads afterwards.
        /// </summary>
        private sealed class PropertyHost : MTPA_HOST_ITradingPlugin
        {
            public object TraderAdditionalParams { get; set; }
            public object Plugin { get; set; }
        }

        // The window offers the order groups and broker accounts the settings keep; the ones chosen
        // there reach the host as the trader's parameters.
        [Fact]
        public void ShowProperties_OffersTheStoredGroupsAndAccounts_HandsTheChosenToTheHost()
        {
            using (var session = new HostSession())
            {
                using (var list = new SettingList())
                {
                    // This is the session's own settings key, so the stored account goes when the
                    // session deletes that key.
                    var setting = list.CreateSetting(ETradeModule.Future, MCKind.Tallalio, "", MCTP.TallaLio.ImplMCTP.CommonRegKey, "").Base;
                    setting.AccList.Add(AccRec.FetchAccRec(HostSession.ACCOUNT));
                    setting.SaveAccList();
                }
                var host = new PropertyHost { Plugin = session.Plugin };
                Tuple<string[], string[]> offered = null;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<TraderAdditionalParamsForm>().FirstOrDefault();
                    // Once the offer is recorded, later ticks return at once, so save is clicked
                    // only once.
                    if (form == null || offered != null)
                        return;
                    var groups = (ComboBox)form.GetType().GetField("cbStrategyName", Members).GetValue(form);
                    var accounts = (ListBox)form.GetType().GetField("lbAccList", Members).GetValue(form);
                    offered = Tuple.Create(groups.Items.Cast<object>().Select(i => i.ToString()).ToArray(), accounts.Items.Cast<object>().Select(i => i.ToString()).ToArray());
                    groups.SelectedIndex = 0;
                    accounts.SelectedIndex = 0;
                    ((Button)form.GetType().GetField("btnSave", Members).GetValue(form)).PerformClick();
                };
                timer.Start();
                try
                {
                    var symbol = ((MTPA_ITradingPluginSymbology3)session.Plugin)[HostSession.SYMBOL];
                    // The timer fills and saves the form while this call runs; true means it was
                    // saved.
                    bool saved = ((MTPA_ITradingPluginPropertiesWindow2)new MCTP.TallaLio.YFPropertyDlg()).ShowProperties(0, host, symbol);

                    Assert.True(saved);
                    var chosen = (TraderAdditionalParams)host.TraderAdditionalParams;
                    Assert.Equal(new[] { "[期]Default" }, offered.Item1);
                    Assert.Equal(new[] { HostSession.ACCOUNT }, offered.Item2);
                    Assert.Equal(("[期]Default", HostSession.ACCOUNT + "-"), (chosen.StrategyName, chosen.AcInfo));
                }
                finally
                {
                    // Disposing stops the timer, so no tick reaches a later test's forms.
                    timer.Dispose();
                }
            }
        }
    }
}
