/*
 * Exposes the COM entry object that configures the shared base with its kind, registry key, log
 * directory, icon, caption and a future-only module list. It registers FentaVio as the future
 * broker. CommonRegKey and AppCaption are also used by YFPropertyDlg, so both stay consistent.
 */
using System;
using Core.BaseBroker;
using Core.BaseImplMCTP;
using Core.PELRATOR;
using DallaTix.Properties;
using FentaVio;
using System.Runtime.InteropServices;
using System.Management;

namespace MCTP.TallaLio
{
    [Guid("D886B4D3-2056-47a5-9325-3BA01C51AD7D")]
    [ProgId("MCTP.TallaLio64.12")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ImplMCTP : BaseImplMCTP
    {
        protected override string _DefaultArkID { get; } = "ORDER_HN";

        public const string CommonRegKey = @"Software\TS Support\TallaLio MultiCharts64\TraderServer\TallaLio64";
        public const string AppCaption = "示範MultiCharts";

        public ImplMCTP()
            : base(Core.MCKind.Tallalio, CommonRegKey, @"C:\TallaLioMC12log\", Resources.HNMCLogo, AppCaption, true, new[] { ETradeModule.Future }) { }

        /// <summary>
        /// Points the host at YFPropertyDlg through its CLSID constant.
        /// </summary>
        public override string PropertyWindowCLSID => YFPropertyDlg.CLSID;

        protected override void RegisterBroker(BrokerManager manager)
        {
            // The same broker type is named in GenOEMDefaultData.
            manager.RegisterFutureBroker(typeof(FentaVio.FentaVio));
        }

    }
}
