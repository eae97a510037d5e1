using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ATPluginInterface;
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
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

        private sealed class PropertyHost : MTPA_HOST_ITradingPlugin
        {
            public object TraderAdditionalParams { get; set; }
            public object Plugin { get; set; }
        }

        // The account typed and the order group chosen in the window reach the host as the
        // trader's parameters.
        [Fact]
        public void ShowProperties_HandsTheChosenAccountAndOrderGroupToTheHost()
        {
            using (var session = new HostSession())
            {
                var host = new PropertyHost { Plugin = session.Plugin };
                string offered = null;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<TraderAdditionalParamsForm>().FirstOrDefault();
                    if (form == null || offered != null)
                        return;
                    var groups = (ComboBox)form.GetType().GetField("cbStrategyName", Members).GetValue(form);
                    groups.SelectedIndex = 0;
                    offered = groups.SelectedItem.ToString();
                    ((TextBox)form.GetType().GetField("edAccNo", Members).GetValue(form)).Text = HostSession.ACCOUNT;
                    ((Button)form.GetType().GetField("btnSave", Members).GetValue(form)).PerformClick();
                };
                timer.Start();
                try
                {
                    var symbol = ((MTPA_ITradingPluginSymbology3)session.Plugin)[HostSession.SYMBOL];
                    bool saved = ((MTPA_ITradingPluginPropertiesWindow2)new MCTP.TallaLio.YFPropertyDlg()).ShowProperties(0, host, symbol);

                    Assert.True(saved);
                    var chosen = (TraderAdditionalParams)host.TraderAdditionalParams;
                    Assert.Equal((offered, "F001", TestCertificate.USER), (chosen.StrategyName, chosen.BranchID, chosen.AcNo));
                }
                finally
                {
                    timer.Dispose();
                }
            }
        }
    }
}
