using System;
using ATPluginInterface;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;
using Tests.Broker;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// What the host asks of an unconnected plug-in: symbol mapping and the trader parameters it
    /// keeps in its workspace.
    /// </summary>
    [Collection(TestCertificate.COLLECTION)]
    public class MappingTests : IClassFixture<TestCertificate>
    {
        // The host's symbol becomes the broker symbol string, and the string gives the symbol back.
        [Fact]
        public void BrokerSymbolName_MapsBothWays()
        {
            using (var session = new HostSession())
            {
                var info = new MTPA_MCSymbolInfo2
                {
                    SymbolName = "MXFB7", SymbolRoot = "MXF", SymbolExchange = "TAIFEX",
                    SymbolCategory = MTPA_MCSymbolCategories.eMTPA_MCSC_FUTURE, SymbolExpiry = new DateTime(2027, 2, 17), BigPointValue = 50
                };

                string name = ((MTPA_ITradingPluginSymbology3)session.Plugin).get_BrokerSymbolName(info);
                MTPA_MCSymbolInfo2 back = ((MTPA_ITradingPluginSymbology3)session.Plugin)[name];

                Assert.Equal(HostSession.SYMBOL, name);
                Assert.Equal((info.SymbolName, info.SymbolRoot, info.SymbolExchange, info.SymbolCategory, info.SymbolExpiry, info.BigPointValue),
                             (back.SymbolName, back.SymbolRoot, back.SymbolExchange, back.SymbolCategory, back.SymbolExpiry, back.BigPointValue));
                Assert.Equal(MTPA_MCSymbolCategories.eMTPA_MCSC_FUTURE, ((MTPA_ITradingPluginSymbology2)session.Plugin)[name]);
            }
        }

        // The trader parameters serialize and come back equal; the account is the trader's
        // account property.
        [Fact]
        public void TraderParameters_SerializeAndComeBackEqual()
        {
            using (var session = new HostSession())
            {
                var p = new TraderAdditionalParams { StrategyName = "Default", BranchID = "F001", AcNo = TestCertificate.USER, FenviviaSignalStrategyName = "S1" };

                byte[] stream = ((MTPA_ITPSerializable)session.Plugin).SerializeTraderAdditionalParams(p);
                var back = (TraderAdditionalParams)((MTPA_ITPSerializable)session.Plugin).DeSerializeTraderAdditionalParams(stream);

                Assert.Equal((p.StrategyName, p.BranchID, p.AcNo, p.SubAcNo, p.AcGrp, p.FenviviaSignalStrategyName),
                             (back.StrategyName, back.BranchID, back.AcNo, back.SubAcNo, back.AcGrp, back.FenviviaSignalStrategyName));
                Assert.Equal(p.AcInfo, ((MTPA_ITraderPropertiesInfo)session.Plugin)[7, back, MTPA_TraderProperties.eMTPA_TP_Account]);
            }
        }
    }
}
