/*
 * Shows the broker login dialog and, on success, saves what the host needs: order bridge
 * connection, future group, datafeed login and strategy, and returns the user and licence through
 * out parameters. A dialog result without info, or a required forced update, ends the flow with
 * false before anything is saved.
 */
using System;
using System.Runtime.InteropServices;
using Core.BaseBroker;
using Core.BaseImplMCTP.OEM;
using RALVERIX.Forms;
using WebUrl35;

namespace DallaTix
{
    [ComVisible(true)]
    [Guid("98F06348-03B7-4241-B71E-F97C09B2872F")]
    [ProgId("FenviviaLogin.TallaLio64.12")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FenviviaLogin : IFenviviaLogin, IFenviviaLoginBase
    {

        public virtual bool ShowLoginDialog(out string mcUser, out string mcLicence)
        {
            // Both outputs are cleared first, so every false return still leaves them as empty
            // strings.
            mcUser = string.Empty;
            mcLicence = string.Empty;
            var logininfo = new TallaLioBrokerLogin();
            var loginDlg = new BrokerLoginForm(logininfo);
            var rtn = loginDlg.ShowLoginDialog();
            loginDlg.Dispose();
            // A null result or one without info counts as a cancelled login.
            if (!(rtn?.HasInfo ?? false))
                return false;
            if (rtn.NeedUpdateComponent)
            {
                string componentName = "TallaLioComponent64.exe";
                var oemDefaultData = logininfo.OEMDefData;
                String args = IFenviviaLoginBaseExtension.BuildUpdateArgs(this, rtn, oemDefaultData.BrokerWeb);
                IFenviviaLoginBaseExtension.OpenUpdateProcess(this, "示範MultiCharts", componentName, args);
                // The update process has already been started here; a forced update only stops the
                // login afterwards.
                if (rtn.NeedUpdateFource)
                    return false;
            }
            //設定BRIDGE連線參數
            if (loginDlg.LoginForTest)
            {
                // LoginForTest picks the test bridge address; other arguments match the live call.
                logininfo.SaveFutureBrokerConnectParamForTest(rtn.BrokerAcct, rtn.BrokerPwd, "203.0.113.15:6003", "XMOrd", "");
            }
            else
            {
                logininfo.SaveFutureBrokerConnectParam(rtn.BrokerAcct, rtn.BrokerPwd, "mc.broker.example:6003", "XMOrd", "");
            }

            //設定到FUTURE GROUP
            logininfo.SetFutureParts(true);
            //存放DATAFEEDS登錄資料
            logininfo.SaveLoginInfoForDF(rtn);
            //存放MC登錄資料與語系
            var sgy = logininfo.GetOEMStrategy(rtn);
            logininfo.SaveStrategyForMC(sgy);
            // Outputs are set only after every save step has run.
            mcUser = rtn.MCUser;
            mcLicence = rtn.LicenceCode;
            return true;

        }

        public int getmonth()
        {
            // Local month, 1 to 12.
            return DateTime.Now.Month;
        }
    }
}
