/*
 * Builds update arguments from the component versions returned at login and starts an external
 * updater process with them. BuildCompoentUpdateArgs formats a single component, and
 * BuildUpdateArgs joins the main, broker and data components from an OEMLoginInfo into one string.
 * OpenUpdateProcess then launches the named executable with that string. OEMDefaultData holds the
 * fixed per-OEM broker types, file names and links, and resolves the install directory from the
 * current user's registry. OEMLoginInfo carries the login result and reports whether any component
 * needs an update, or a forced one.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

using Microsoft.Win32;

using Logger;


namespace Core.BaseImplMCTP.OEM
{
    public static class IFenviviaLoginBaseExtension
    {
        public static string BuildUpdateArgs(this IFenviviaLoginBase login, OEMLoginInfo info, string bkWeb)
        {
            string mcArgs = login.BuildCompoentUpdateArgs(info.MCComponent);
            string bkArgs = login.BuildCompoentUpdateArgs(info.BKComponent);
            string dfArgs = login.BuildCompoentUpdateArgs(info.DFComponent);

            // Example: three components formatted as "MC,1.0,1.1,2,dl" give
            // "MC...|BK...|DF...@web". The updater must split on "@" first and then on "|".
            return mcArgs + "|" + bkArgs + "|" + dfArgs + "@" + bkWeb;
        }

        public static string BuildCompoentUpdateArgs(this IFenviviaLoginBase login, ComponentInfo info)
        {
            // The policy is written as its integer value, so the receiving updater must map the
            // numbers back to policies.
            return string.Format("{0},{1},{2},{3},{4}",
                info.ComponentName, info.LocalVer, info.RemoteVer, (int)info.UpdatePolicy, info.DownloadLink);
        }

        public static void OpenUpdateProcess(this IFenviviaLoginBase login, string title, string processName, string args, string mcProcessName = null)
        {
            try
            {
                // Launches only when no process of this name is running, so a second click while
                // an update is in progress starts nothing.
                if (Process.GetProcessesByName(processName).Count() == 0)
                {
                    ProcessStartInfo pi =
                        new ProcessStartInfo();

                    pi.FileName = processName;
                    // Removes every space, including any inside component names or download links,
                    // so those values must not depend on spaces.
                    string s = args.Replace(" ", "");
                    pi.Arguments = s == null ? "" : s;
                    if (!string.IsNullOrEmpty(mcProcessName))
                    {
                        // Appended after a single space, so it reaches the updater as a separate
                        // trailing argument.
                        pi.Arguments += ' ' + mcProcessName;
                    }

                    Process p =
                        new Process() { StartInfo = pi };
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing executable or null args, is only shown to the
                // user with the given title. It is not rethrown, so the caller cannot tell whether
                // the launch succeeded.
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OKCancel, 
                    MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

    }

    /// <summary>
    /// Per-OEM defaults. The setters are private, so values are fixed at construction.
    /// </summary>
    public struct OEMDefaultData
    {
        public Type FutureBrokerType { get; private set; }
        public Type StockBrokerType { get; private set; }

        public string RegRoot { get; private set; }
        public string RegTradingServer { get; private set; }

        public string MCPath { get; private set; }
        public string MCFileName { get; private set; }
        public string MCLink { get; private set; }

        public string BKFileName { get; private set; }
        public string BKLink { get; private set; }

        public string DFFileName { get; private set; }
        public string DFLink { get; private set; }

        public string BrokerWeb { get; private set; }

        /// <summary>
        /// Uses the single broker type for both the futures and the stock broker.
        /// </summary>
        public OEMDefaultData(
                    Type bkType, string regRoot, string regTradingServer,
                    string mcFile, string mcLink,
                    string bkFile, string bkLink,
                    string dfFile, string dfLink,
                    string bkWeb)
            : this(bkType, bkType, regRoot, regTradingServer, mcFile, mcLink, bkFile, bkLink, dfFile, dfLink, bkWeb)
        {
        }

        public OEMDefaultData(
                    Type futBkType, Type stkBkType, string regRoot, string regTradingServer,
                    string mcFile, string mcLink,
                    string bkFile, string bkLink,
                    string dfFile, string dfLink,
                    string bkWeb)
        {
            FutureBrokerType = futBkType;
            StockBrokerType = stkBkType;

            RegRoot = regRoot;
            RegTradingServer = regTradingServer;

            MCFileName = mcFile;
            MCLink = mcLink;

            BKFileName = bkFile;
            BKLink = bkLink;

            DFFileName = dfFile;
            DFLink = dfLink;

            BrokerWeb = bkWeb;

            // OpenSubKey returns null when the key is absent, and the null-conditional call then
            // yields null instead of throwing.
            using (var k = Registry.CurrentUser.OpenSubKey(regRoot))
            {
                // Falls back to the application's startup directory with a trailing backslash when
                // the key, the value, or a string value is missing.
                MCPath = k?.GetValue("RootDirectory") as string ?? Application.StartupPath + "\\";
            }
        }
    }

    /// <summary>
    /// The constructor is internal, so only this assembly creates instances and fills the
    /// properties from the login response.
    /// </summary>
    public class OEMLoginInfo
    {
        /// <summary>
        /// 會取得版本資訊
        /// </summary>
        public bool HasInfo { get; internal set; }

        public string MCUser { get; internal set; }
        public ComponentInfo MCComponent { get; internal set; }
        public ComponentInfo BKComponent { get; internal set; }
        public ComponentInfo DFComponent { get; internal set; }

        public string ServerMsg { get; internal set; }

        public bool NeedChangePwd { get; internal set; }
        public string ChangePwdToken { get; internal set; }

        /// <summary>
        /// 會有任一個元件要更新時為 True
        /// </summary>
        public bool NeedUpdateComponent
        {
            get
            {
                // True for any policy other than NoNeed, including policies that are not forced.
                return MCComponent.UpdatePolicy != OEMUpdatePolicy.NoNeed ||
                    BKComponent.UpdatePolicy != OEMUpdatePolicy.NoNeed ||
                    DFComponent.UpdatePolicy != OEMUpdatePolicy.NoNeed;
            }
        }

        /// <summary>
        /// 會有任一個元件要強制更新時為 True
        /// </summary>
        public bool NeedUpdateFource
        {
            get
            {
                // Only Upgrade and Downgrade count as forced. Any other non-NoNeed policy makes
                // NeedUpdateComponent true while this stays false.
                return MCComponent.UpdatePolicy == OEMUpdatePolicy.Upgrade ||
                    MCComponent.UpdatePolicy == OEMUpdatePolicy.Downgrade ||
                    BKComponent.UpdatePolicy == OEMUpdatePolicy.Upgrade ||
                    BKComponent.UpdatePolicy == OEMUpdatePolicy.Downgrade ||
                    DFComponent.UpdatePolicy == OEMUpdatePolicy.Upgrade ||
                    DFComponent.UpdatePolicy == OEMUpdatePolicy.Downgrade;
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so it can be read before the login response
        /// sets it.
        /// </summary>
        public string BrokerAcct { get; internal set; } = string.Empty;
        public string BrokerPwd { get; internal set; } = string.Empty;

        /// <summary>
        /// QT 需要自動登入
        /// </summary>
        public string QTName { get; internal set; } = string.Empty;
        /// <summary>
        /// QT 需要自動登入
        /// </summary>
        public string QTPwd { get; internal set; } = string.Empty;

        public string LicenceCode { get; internal set; }

        internal OEMLoginInfo() { }
    }

    public class OEMStrategyInfo
    {
        public OEMStrategyInfo() {}
    }
}
