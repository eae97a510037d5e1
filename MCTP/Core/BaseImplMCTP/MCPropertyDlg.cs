/*
 * Supplies the COM-visible properties window for a trading plugin, a control that wraps the
 * plugin's connection calls, and a per-order record. When the host asks for default or interactive
 * properties, the dialog first makes sure one shared PluginControl exists. It then gets a
 * TraderAdditionalParams object, from the host or from the edit form, and stores it back on the
 * host. It also registers that object's account and strategy name in process-wide data under a
 * "symbol_signalStrategy" key. PluginControl tries each plugin call directly and, if the call
 * throws, repeats it through Invoke on its own handle's thread.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ATPluginInterface;
using FENVIVIA.Global;
using ExtLib;
using System.Xml.Serialization;
using System.Drawing;
using IniTool;
using Microsoft.Win32;
using Core.BaseImplMCTP.AP_Side.TraderAdditionalForm;

namespace Core.BaseImplMCTP
{
    [ComVisible(true)]
    public class MCPropertyDlg : MTPA_ITradingPluginPropertiesWindow2, MTPA_ITradingPluginInfo, MTPA_ITradingPluginPropertiesWindow
    {
        /// <summary>
        /// Static, so it is shared by every dialog instance: the first InitializePlugin call
        /// (either overload) creates it, and later calls with another host or plugin keep that
        /// first wrapper.
        /// </summary>
        private static PluginControl Plugin_;
        private string CommonRegKey_;
        private string Caption_;
        /// <summary>
        /// Only read by PropertyWindowCLSID; it stays null unless something outside this class
        /// assigns it.
        /// </summary>
        public string CLSID_;
        private System.Drawing.Icon AppIcon_;
        /// <summary>
        /// Set only by the four-argument constructor and handed to the form's SetLayout together
        /// with the layout.
        /// </summary>
        private bool isOEM;

        private AP_Side.TraderAdditionalForm.LayoutType FrmLayout_ = AP_Side.TraderAdditionalForm.LayoutType.None;
        public MCPropertyDlg(string commonRegKey, System.Drawing.Icon icon, string caption)
        {
            CommonRegKey_ = commonRegKey;
            AppIcon_ = icon;
            Caption_ = caption;
        }
        public MCPropertyDlg(string commonRegKey, System.Drawing.Icon icon, string caption, AP_Side.TraderAdditionalForm.LayoutType frmLayout)
        {
            CommonRegKey_ = commonRegKey;
            AppIcon_ = icon;
            Caption_ = caption;
            FrmLayout_ = frmLayout;

            // Example: LayoutType.None or Cubic leaves isOEM false; any other layout value makes
            // it true.
            if (FrmLayout_ != AP_Side.TraderAdditionalForm.LayoutType.None && FrmLayout_ != AP_Side.TraderAdditionalForm.LayoutType.Cubic)
            {
                isOEM = true;
            }
        }

        private void InitializePlugin(MTPA_HOST_ITradingPlugin host)
        {
            if (MCPropertyDlg.Plugin_ == null)
            {
                MCPropertyDlg.Plugin_ = new PluginControl(host.Plugin as MTPA_ITradingPlugin);
            }
        }

        public static void InitializePlugin(MTPA_ITradingPlugin plungin)
        {
            if (MCPropertyDlg.Plugin_ == null)
            {
                MCPropertyDlg.Plugin_ = new PluginControl(plungin);
            }
        }

        /// <summary>
        /// The MTPA_ITradingPluginPropertiesWindow methods do nothing and report success; parameter
        /// handling happens only in the MTPA_ITradingPluginPropertiesWindow2 methods below.
        /// </summary>
        bool MTPA_ITradingPluginPropertiesWindow.SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return true;
        }

        bool MTPA_ITradingPluginPropertiesWindow.ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return true;

        }
        bool MTPA_ITradingPluginPropertiesWindow2.SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            this.InitializePlugin(Host);

            // If the host holds nothing or an object of another type, the as-cast yields null and
            // a default TraderAdditionalParams is created, then written back so later calls find
            // it on the host.
            TraderAdditionalParams taParams = Host.TraderAdditionalParams as TraderAdditionalParams;
            if (taParams == null)
                taParams = new TraderAdditionalParams();

            Host.TraderAdditionalParams = taParams;

            // Key is symbol name, underscore, signal strategy name, e.g. symbol "ABC" with
            // strategy "S1" gives "ABC_S1"; ShowProperties builds the same key, so both paths
            // write the same entries.
            MCProcessGlobalData.MCProcessGlobalStrategySymbolAccount.InsertAccountInfoData(_SymbolInfo.SymbolName + "_" + taParams.FenviviaSignalStrategyName, taParams.AcInfo);
            MCProcessGlobalData.MCProcessGlobalStrategySymbolAccount.InsertOrderGroupData(_SymbolInfo.SymbolName + "_" + taParams.FenviviaSignalStrategyName, taParams.StrategyName);

            return true;
        }

        bool MTPA_ITradingPluginPropertiesWindow2.ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            this.InitializePlugin(Host);

            TraderAdditionalParamsForm _TraderAdditionalParamsForm = new TraderAdditionalParamsForm();
            _TraderAdditionalParamsForm.SetLayout(FrmLayout_ , isOEM);

            // Title becomes the caption, " / ", then the form's own text.
            _TraderAdditionalParamsForm.Text = Caption_ + " / " + _TraderAdditionalParamsForm.Text;
            _TraderAdditionalParamsForm.Icon = AppIcon_;
            _TraderAdditionalParamsForm.CreateControl();

            // The form gets the shared plugin wrapper and the host's current params; when Execute
            // returns false nothing is written, so host params and the global entries keep their
            // previous values.
            if (!_TraderAdditionalParamsForm.Execute(ParentHWND, MCPropertyDlg.Plugin_, Host.TraderAdditionalParams as TraderAdditionalParams, CommonRegKey_, false))
            {
                return false;
            }
            

            // The form's params object replaces the host's, and its account and strategy are
            // registered under the same key shape as in SetDefaultProperties.
            Host.TraderAdditionalParams = _TraderAdditionalParamsForm.TraderAdditionalParams;

            MCProcessGlobalData.MCProcessGlobalStrategySymbolAccount.InsertAccountInfoData(_SymbolInfo.SymbolName + "_" + _TraderAdditionalParamsForm.TraderAdditionalParams.FenviviaSignalStrategyName, _TraderAdditionalParamsForm.TraderAdditionalParams.AcInfo);
            MCProcessGlobalData.MCProcessGlobalStrategySymbolAccount.InsertOrderGroupData(_SymbolInfo.SymbolName + "_" + _TraderAdditionalParamsForm.TraderAdditionalParams.FenviviaSignalStrategyName, _TraderAdditionalParamsForm.TraderAdditionalParams.StrategyName);

            return true;
        }

        string MTPA_ITradingPluginInfo.PropertyWindowCLSID
        {
            get { return CLSID_; }
        }

        MTPA_OrdrsProcessingBasis MTPA_ITradingPluginInfo.OrdresProcessingBasis
        {
            // Always reports per-position processing, whatever the settings.
            get { return MTPA_OrdrsProcessingBasis.eMTPA_OPB_PerPositionBasis; }
        }

        public static void Writelog(string message)
        {
        }
    }

    /// <summary>
    /// Derives from Control so it owns a window handle, which Invoke needs for its fallback calls.
    /// </summary>
    public class PluginControl : Control, Core.BaseImplMCTP.AP_Side.TraderAdditionalForm.IConnectForAccs
    {
        private ATPluginInterface.MTPA_ITradingPlugin Plugin_;
        private bool SyncIsConnectedResult_;

        private delegate void FnSyncConnect(object connectionParams);
        private delegate void FnSyncIsConnected();

        public PluginControl(MTPA_ITradingPlugin plugin)
        {
            Plugin_ = plugin;
            // Creating the handle here ties it to the constructing thread; Invoke later runs the
            // fallback calls on that thread.
            CreateHandle();
        }

        /// <summary>
        /// The field is cleared before the release so later use sees null rather than a released
        /// COM object; ReleaseComObject is called only when the instance really is a COM object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            MTPA_ITradingPlugin Tmp = Plugin_;
            if (Tmp != null)
            {
                Plugin_ = null;
                if (Tmp.GetType().IsCOMObject)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Tmp);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Invoke以同步化呼叫SyncIsConnected之後再傳回
        /// </summary>
        private void SyncIsConnected()
        {
            SyncIsConnectedResult_ = Plugin_.IsConnected;
        }

        /// <summary>
        /// 跨執行緒呼叫
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Any exception from the direct call triggers a retry through Invoke, which blocks
                // until SyncIsConnected has stored the value in SyncIsConnectedResult_, so the
                // field is read only after it is written.
                try
                {
                    return Plugin_.IsConnected;
                }
                catch
                {
                    this.Invoke(new FnSyncIsConnected(SyncIsConnected));
                    return SyncIsConnectedResult_;
                }
            }
        }

        /// <summary>
        /// Invoke以同步化呼叫SyncConnect之後再傳回
        /// </summary>
        private void SyncConnect(object connectionParams)
        {
            Plugin_.Connect(connectionParams);
        }
        public void Connect()
        {
            object connectionParams = null;
            try
            {
                Plugin_.Connect(connectionParams);
            }
            catch
            {
                // connectionParams is null on both the direct and the Invoke path.
                this.Invoke(new FnSyncConnect(SyncConnect), connectionParams);
            }
        }

        /// <summary>
        /// Invoke以同步化呼叫SyncDisconnect之後再傳回
        /// </summary>
        private void SyncDisconnect(object n)
        {
            Plugin_.Disconnect();
        }
        public void Disconnect()
        {
            try
            {
                Plugin_.Disconnect();
            }
            catch
            {
                // Reuses the one-argument FnSyncConnect delegate; SyncDisconnect ignores its
                // argument, and the array supplies that single null.
                this.Invoke(new FnSyncConnect(SyncDisconnect), new object[] { null });
            }
        }
    }

    /// <summary>
    /// Holds one order's identity plus running deal totals; DealQty and amounts may carry a sign,
    /// so the tracking properties report absolute values.
    /// </summary>
    class TempOrder
    {
        public string Symbol;
        public MTPA_MCSymbolInfo2 SymbolInfo;
        public string Account;
        public int OrderID;
        public MTPA_SOrder3 Order;

        public double OrderPrice;
        public double TriggerPrice;

        public double DealQty;
        public double TotalAmount;
        public double LastDealPrice;

        public int DealQty_Track
        {
            get
            {
                // The cast truncates fractions, e.g. DealQty -2.7 gives 2.
                return (int)Math.Abs(DealQty);
            }
        }

        public double AvgPrice
        {
            get
            {
                if (!this.HasDeal)
                    return (double)0;

                // Example: DealQty -3 and TotalAmount -300 give 100; the HasDeal check returns 0
                // instead of dividing by zero.
                return Math.Abs(this.TotalAmount / this.DealQty);

            }
        }

        public double LastDealPrice_Track
        {
            get
            {
                return Math.Abs(this.LastDealPrice);
            }
        }

        public bool HasDeal
        {
            get
            {
                return this.DealQty != 0;
            }
        }

        public string Key
        {
            get
            {
                // Example: account "A1" and symbol "XYZ" give "A1_XYZ".
                return this.Account + "_" + this.Symbol;
            }
        }

        public TempOrder(string symbol, MTPA_MCSymbolInfo2 symbolinfo, string account, int orderID, MTPA_SOrder3 order)
        {
            Symbol = symbol;
            SymbolInfo = symbolinfo;
            Account = account;
            OrderID = orderID;
            Order = order;
        }
    }
}
