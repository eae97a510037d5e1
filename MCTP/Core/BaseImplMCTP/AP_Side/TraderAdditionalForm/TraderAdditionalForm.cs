/*
 * Holds a trading strategy name and an order account, and shows the modal dialog the host platform
 * uses to edit them. TraderAdditionalParams turns account text into branch, account and subaccount
 * fields or an account group, and saves itself as "strategy,account" text through
 * PersistentString. Execute first loads strategy names from the registry key it is given, under
 * the Future and Stock subkeys, into both the combo box and the Strategies_ list. It then shows
 * the current values and opens the dialog owned by the host window. Opening the form fires Load,
 * which fills the account list from the same key. On OK the combo selection and account text are
 * parsed into the form's own TraderAdditionalParams.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Core.BaseImplMCTP.Tools;
namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    /// <summary>
    /// 委託模組相關設定參數資料介面
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class TraderAdditionalParams
    {
        /// <summary>
        /// 委託模組名稱
        /// </summary>
        public string StrategyName = String.Empty;

        /// <summary>
        /// 券商代號
        /// </summary>
        public string BranchID = String.Empty;

        /// <summary>
        /// 下單帳號
        /// </summary>
        public string AcNo = String.Empty;

        /// <summary>
        /// 子帳戶 (非必填項)
        /// </summary>
        public string SubAcNo = String.Empty;

        /// <summary>
        /// 帳號群組 (只供國內下單使用, 毋需手動填寫)
        /// </summary>
        public string AcGrp = String.Empty;

        /// <summary>
        /// Kway訊號策略名稱 (非必填項)
        /// </summary>
        public string FenviviaSignalStrategyName = String.Empty;

        /// <summary>
        /// Read-only, so XML serialization skips it. ToString writes it after the strategy, and
        /// ParseAccountInformation and the PersistentString setter read the same text back.
        /// </summary>
        public string AcInfo
        {
            get
            {
                // When an account group is set it replaces the branch-account-subaccount form
                // entirely. Example: "F00", "0123456", "" gives "F00-0123456-".
                if (String.IsNullOrEmpty(AcGrp))
                    return String.Format("{0}-{1}-{2}", BranchID, AcNo, SubAcNo);
                else
                    return AcGrp;
            }
        }

        /// <summary>
        /// 清除所有欄位值
        /// </summary>
        public void Reset()
        {
            this.FenviviaSignalStrategyName = string.Empty;
            this.StrategyName = String.Empty;
            this.BranchID = String.Empty;
            this.AcNo = String.Empty;
            this.SubAcNo = String.Empty;
            this.AcGrp = String.Empty;
        }

        /// <summary>
        /// 解析由平台介面傳入的下單策略和帳戶資訊
        /// </summary>
        /// <param name="strategy">下單策略</param>
        /// <param name="acct">帳戶資訊</param>
        public void ParseAccountInformation(string strategy, string acct)
        {
            // Reset first so fields from an earlier account do not survive; this also clears
            // FenviviaSignalStrategyName, which callers set again afterwards.
            this.Reset();
            // The strategy is kept even when acct is null or empty. The account fields then stay
            // empty and AcInfo becomes "--".
            this.StrategyName = strategy;
            if (String.IsNullOrEmpty(acct))
                return;
            // A value containing '-' is split into branch, account and subaccount. Extra parts
            // after the third are ignored. A value without '-' is taken as an account group.
            if (acct.Contains('-'))
            {
                // Example: "F00-0123456-0001" gives BranchID "F00", AcNo "0123456" and SubAcNo
                // "0001". "F00-0123456" leaves SubAcNo empty. Split always returns at least one
                // element, so the first check always passes.
                string[] acctstr = acct.Split(new Char[] { '-' });
                if (acctstr.Length >= 1) this.BranchID = acctstr[0];
                if (acctstr.Length >= 2) this.AcNo = acctstr[1];
                if (acctstr.Length >= 3) this.SubAcNo = acctstr[2];
            }
            else
                this.AcGrp = acct;
        }

        public override string ToString()
        {
            // "strategy,account"; PersistentString reads the same layout back.
            return this.StrategyName + "," + this.AcInfo;
        }

        /// <summary>
        /// XmlIgnore keeps this computed text out of XML output, so only the public fields are
        /// written.
        /// </summary>
        [XmlIgnore]
        public string PersistentString
        {
            get { return this.ToString(); }
            // The setter leaves FenviviaSignalStrategyName unchanged. When the text has no comma,
            // it also keeps the previous StrategyName and treats the whole value as the account.
            set
            {
                // Only the first comma separates the strategy, so a strategy name must not contain
                // commas.
                int index = value.IndexOf(',');
                if (index >= 0)
                {
                    this.StrategyName = value.Substring(0, index);
                    value = value.Substring(index + 1);
                }
                // Clearing first means no field from an earlier account survives a value that sets
                // only some of them.
                this.BranchID = String.Empty;
                this.AcNo = String.Empty;
                this.SubAcNo = String.Empty;
                this.AcGrp = String.Empty;
                if (!value.Contains('-'))
                    this.AcGrp = value;
                // Example: "S,F00-0123456-0001" restores all three parts. "S,--", written for an
                // empty account, splits into three empty strings, so every field ends up empty.
                string[] acctstr = value.Split(new Char[] { '-' });
                // A value without '-' is restored as a group. Otherwise the account is restored
                // only when there are at least three parts; a two-part account is not read back.
                if (acctstr.Length >= 3)
                {
                    this.BranchID = acctstr[0];
                    this.AcNo = acctstr[1];
                    this.SubAcNo = acctstr[2];
                }
            }
        }
    }

  
    /// <summary>
    /// Fenvivia 提供給平台模組用來設定TAP使用的帳戶資訊
    /// </summary>
    public class TraderAdditionalParamsForm : Form
    {
        /// <summary>
        /// Holds the name last accepted by ShowStrategy, or empty after a rejected name.
        /// </summary>
        private string strStrategyName = string.Empty;
        /// <summary>
        /// Set by SetLayout and read by Execute.
        /// </summary>
        private bool isOEM = false;
        /// <summary>
        /// Strategy names read from the registry, with each name as both key and value. It is used
        /// to check a name before selecting it in the combo box.
        /// </summary>
        SortedList<string, string> Strategies_ = new SortedList<string, string>();

        public void AddStrategies(string StrategyName)
        {
            // SortedList.Add throws on a duplicate key, so the same name must not be added twice.
            lock (Strategies_)
                Strategies_.Add(StrategyName, StrategyName);
        }

        public bool RemoveStrategies(string StrategyName)
        {
            lock (Strategies_)
                return Strategies_.Remove(StrategyName);
        }

        /// <summary>
        /// Returns true only for a non-empty name that was loaded. The stored value itself is not
        /// used.
        /// </summary>
        public bool TryGetValueStrategies(string strategyName)
        {
            if (string.IsNullOrEmpty(strategyName))
            {
                return false;
            }
            lock (Strategies_)
            {
                string name;
                if(!Strategies_.TryGetValue(strategyName, out name))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The combo box is a DropDownList, so only a name already in its items can be selected. An
        /// unknown name clears the selection and returns false.
        /// </summary>
        public bool ShowStrategy(string strategyName)
        {
            var ret = false;
            if (this.TryGetValueStrategies(strategyName))
            {
                this.cbStrategyName.SelectedItem = strategyName;
                this.strStrategyName = strategyName;
                ret = true;
            }
            else
            {
                this.cbStrategyName.SelectedItem = null;
                this.strStrategyName = String.Empty;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Reads the OrderGroup value under HKEY_CURRENT_USER\commonRegKey\Future and \Stock.
        /// </summary>
        private void LoadStrategyName(string commonRegKey)
        {
            string[] subTypes = new string[] { "Future", "Stock" };

            cbStrategyName.Items.Clear();
            // Both lists are rebuilt from the registry on every call, so entries from an earlier
            // key do not remain.
            Strategies_.Clear();

            for (int i = 0; i < subTypes.Length; i++)
            {
                string regPath = commonRegKey + "\\" + subTypes[i];
                string text = "";
                // Each name gets a prefix for its market, so futures and stock groups with the
                // same name stay separate keys.
                if (subTypes[i] == "Future")
                    text = "期";
                if (subTypes[i] == "Stock")
                    text = "證";

                try
                {
                    // Each market has its own try block, so an exception here is ignored and the
                    // other market is still read. This includes the duplicate-key exception from
                    // AddStrategies, which ends this market's loop.
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey(regPath);
                    if (rk != null)
                    {
                        object regValue = rk.GetValue("OrderGroup");
                        if (regValue != null)
                        {
                            // OrderGroup holds entries like "name[...]". Only pieces with exactly
                            // one '[' are kept, and their text before '[' becomes the name.
                            // Example: "A[1]B[2]" gives "A" and "B".
                            string[] arrOrderGroup = regValue.ToString().Split(new char[] { ']' });                            
                            foreach (string item in arrOrderGroup)
                            {
                                string[] pws = item.Split(new char[] { '[' });
                                if (pws.Length == 2)
                                {
                                    // Example: "A" under Future becomes "[期]A". This prefixed text
                                    // is also what Execute later stores as StrategyName.
                                    var key = "[" + text + "]" + pws[0];
                                    this.AddStrategies(key);
                                    cbStrategyName.Items.Add(key);
                                }
                            }
                        }
                        rk.Close();
                    }
                }
                catch (Exception) { }
            }
            // Adds an empty item so the drop-down list is never empty.
            if (cbStrategyName.Items.Count == 0)
                cbStrategyName.Items.Add("");
        }

        /// <summary>
        /// Fenvivia 提供給平台模組用的參數資料物件
        /// </summary>
        public TraderAdditionalParams TraderAdditionalParams { get; private set; } = new TraderAdditionalParams();
        /// <summary>
        /// Empty until Execute stores the key it was given. ReloadAccList reads it.
        /// </summary>
        string CommonRegKey_ = "";
        LayoutType layout = LayoutType.None;

        /// <summary>
        /// 建構子
        /// </summary>
        public TraderAdditionalParamsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 執行設定帳戶彈出式表單
        /// </summary>
        /// <param name="parentHWND">傳入 FenviviaPlatform 介面呈現的華爾 (HWND)</param>
        /// <param name="additionalParams">參數資料物件</param>
        /// <param name="commonRegKey">暫存的註冊碼</param>
        public Boolean Execute(UInt64 parentHWND, IConnectForAccs plugin, TraderAdditionalParams additionalParams, String commonRegKey, Boolean autoDisconnect)
        {
            // In OEM mode the notice about account groups is cleared.
            if (isOEM)
                this.lbProVer.Text = "";
            // Must run before ShowStrategy, because ShowStrategy accepts only names that were
            // loaded here.
            this.LoadStrategyName(commonRegKey);
            // Stored before ShowDialog so that the Load handler can read the account list from
            // this key.
            CommonRegKey_ = commonRegKey;

            this.lbAccList.Items.Clear();

            // Without caller parameters, the dialog starts from this form's own object.
            if (additionalParams == null)
                additionalParams = this.TraderAdditionalParams;

            // For a newly reset parameter object this shows "--", since AcInfo joins three empty
            // fields.
            this.edAccNo.Text = additionalParams.AcInfo;
            this.edStrategyName.Text = additionalParams.FenviviaSignalStrategyName;
            // An unknown or empty strategy leaves nothing selected.
            this.ShowStrategy(additionalParams.StrategyName);

            // The host passes its window handle as a 64-bit integer, which is converted to the
            // owner window.
            if (this.ShowDialog(NativeWindow.FromHandle((IntPtr)(long)parentHWND)) != DialogResult.OK)
                return false;
            // Reached only after the Save button, whose DialogResult is OK. Cancel or closing the
            // window returns false and changes no stored values. The writes are marshalled to the
            // form's thread when needed.
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(() =>
                {
                    // Results are written only into this form's own TraderAdditionalParams, even
                    // when the caller passed another object.
                    TraderAdditionalParams.ParseAccountInformation(Convert.ToString(cbStrategyName.SelectedItem), this.edAccNo.Text);
                    TraderAdditionalParams.FenviviaSignalStrategyName = this.edStrategyName.Text;
                }));

            else
            {
                // Convert.ToString of a null selection gives an empty string, so with nothing
                // selected StrategyName becomes empty.
                TraderAdditionalParams.ParseAccountInformation(Convert.ToString(cbStrategyName.SelectedItem), this.edAccNo.Text);
                TraderAdditionalParams.FenviviaSignalStrategyName = this.edStrategyName.Text;
            }
         

            return true;
        }
        /// <summary>
        /// Call this before Execute, because Execute reads isOEM when it starts.
        /// </summary>
        public void SetLayout(LayoutType frmlayout, bool isoem)
        {
            layout = frmlayout;
            isOEM = isoem;
        }
        /// <summary>
        /// Rebuilds the account list from the registry key stored by Execute. If
        /// Tools.GetRegAccList throws, the exception is ignored and the list stays empty.
        /// </summary>
        private void ReloadAccList()
        {
            // Does nothing until Execute has stored a registry key.
            if (CommonRegKey_.Length == 0)
                return;

            this.lbAccList.Items.Clear();
            try
            {
                List<String> acclist = new List<String>();
                Core.BaseImplMCTP.Tools.Tools.GetRegAccList(CommonRegKey_, ref acclist);
                foreach (String acc in acclist)
                {
                    this.lbAccList.Items.Add(acc);
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the clicked account into the edit box, which Execute parses when the dialog
        /// closes with OK.
        /// </summary>
        private void lbAccList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lbAccList.SelectedItem == null)
                return;

            string t = this.lbAccList.SelectedItem.ToString();

            // List items may carry a ':' suffix; only the part before it is used as the account
            // number.
            var i = t.IndexOf(':');

            if (i >= 0)
            {
                // Example: "F00-0123456:abc" puts "F00-0123456" in the box. Only this branch
                // clears the group label.
                this.edAccNo.Text = t.Substring(0, i);
                this.lbAccGroup.Text = String.Empty;
                return;
            }

            this.edAccNo.Text = t;
        }


        /// <summary>
        /// Lets the user reread the registry while the dialog is open.
        /// </summary>
        private void btnReflashAcc_Click(object sender, EventArgs e)
        {
            ReloadAccList();
        }

        /// <summary>
        /// Load fires when the form is shown, which is after Execute has stored CommonRegKey_.
        /// </summary>
        private void TraderAdditionalParamsForm_Load(object sender, EventArgs e)
        {
            ReloadAccList();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TabControl tcSettings;
        private System.Windows.Forms.TabPage tabAcc;
        private System.Windows.Forms.ListBox lbAccList;
        private System.Windows.Forms.Label lbAccNoFormat;
        private System.Windows.Forms.Label lbAccNo;
        private System.Windows.Forms.TextBox edAccNo;
        private System.Windows.Forms.Label lbMoveTo;
        private System.Windows.Forms.Label lbAccGroup;
        private System.Windows.Forms.Label lbProVer;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpStrategy;
        private System.Windows.Forms.ComboBox cbStrategyName;
        private System.Windows.Forms.Label lbStrategy;
        private System.Windows.Forms.Button btnReflashAcc;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox edStrategyName;

        /// <summary>
        /// Disposes the components container when it is set, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed tool window that stays on top of other windows, with the account tab on
        /// the right and the strategy tabs on the left. btnSave returns OK and btnCancel returns
        /// Cancel from ShowDialog, and CancelButton also maps Esc to Cancel. The strategy combo box
        /// is a sorted DropDownList, so users can pick only names loaded from the registry.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.tcSettings = new System.Windows.Forms.TabControl();
            this.tabAcc = new System.Windows.Forms.TabPage();
            this.btnReflashAcc = new System.Windows.Forms.Button();
            this.edAccNo = new System.Windows.Forms.TextBox();
            this.lbAccList = new System.Windows.Forms.ListBox();
            this.lbAccGroup = new System.Windows.Forms.Label();
            this.lbAccNoFormat = new System.Windows.Forms.Label();
            this.lbMoveTo = new System.Windows.Forms.Label();
            this.lbAccNo = new System.Windows.Forms.Label();
            this.lbProVer = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpStrategy = new System.Windows.Forms.TabPage();
            this.cbStrategyName = new System.Windows.Forms.ComboBox();
            this.lbStrategy = new System.Windows.Forms.Label();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.edStrategyName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tcSettings.SuspendLayout();
            this.tabAcc.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tpStrategy.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(638, 431);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 33);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.Location = new System.Drawing.Point(546, 431);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 33);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "儲存";
            this.btnSave.UseVisualStyleBackColor = true;
            // 
            // tcSettings
            // 
            this.tcSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tcSettings.Controls.Add(this.tabAcc);
            this.tcSettings.Location = new System.Drawing.Point(270, 0);
            this.tcSettings.Name = "tcSettings";
            this.tcSettings.SelectedIndex = 0;
            this.tcSettings.Size = new System.Drawing.Size(447, 427);
            this.tcSettings.TabIndex = 2;
            // 
            // tabAcc
            // 
            this.tabAcc.Controls.Add(this.btnReflashAcc);
            this.tabAcc.Controls.Add(this.edAccNo);
            this.tabAcc.Controls.Add(this.lbAccList);
            this.tabAcc.Controls.Add(this.lbAccGroup);
            this.tabAcc.Controls.Add(this.lbAccNoFormat);
            this.tabAcc.Controls.Add(this.lbMoveTo);
            this.tabAcc.Controls.Add(this.lbAccNo);
            this.tabAcc.Location = new System.Drawing.Point(4, 22);
            this.tabAcc.Name = "tabAcc";
            this.tabAcc.Padding = new System.Windows.Forms.Padding(3);
            this.tabAcc.Size = new System.Drawing.Size(439, 401);
            this.tabAcc.TabIndex = 2;
            this.tabAcc.Text = "下單帳號";
            this.tabAcc.UseVisualStyleBackColor = true;
            // 
            // btnReflashAcc
            // 
            this.btnReflashAcc.Font = new System.Drawing.Font("新細明體", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btnReflashAcc.Location = new System.Drawing.Point(339, 14);
            this.btnReflashAcc.Name = "btnReflashAcc";
            this.btnReflashAcc.Size = new System.Drawing.Size(75, 23);
            this.btnReflashAcc.TabIndex = 27;
            this.btnReflashAcc.Text = "更新";
            this.btnReflashAcc.UseVisualStyleBackColor = true;
            this.btnReflashAcc.Click += new System.EventHandler(this.btnReflashAcc_Click);
            // 
            // edAccNo
            // 
            this.edAccNo.Location = new System.Drawing.Point(8, 41);
            this.edAccNo.Name = "edAccNo";
            this.edAccNo.Size = new System.Drawing.Size(141, 22);
            this.edAccNo.TabIndex = 14;
            // 
            // lbAccList
            // 
            this.lbAccList.FormattingEnabled = true;
            this.lbAccList.ItemHeight = 12;
            this.lbAccList.Location = new System.Drawing.Point(180, 41);
            this.lbAccList.Name = "lbAccList";
            this.lbAccList.Size = new System.Drawing.Size(234, 340);
            this.lbAccList.TabIndex = 26;
            this.lbAccList.SelectedIndexChanged += new System.EventHandler(this.lbAccList_SelectedIndexChanged);
            // 
            // lbAccGroup
            // 
            this.lbAccGroup.AutoSize = true;
            this.lbAccGroup.Location = new System.Drawing.Point(8, 78);
            this.lbAccGroup.Name = "lbAccGroup";
            this.lbAccGroup.Size = new System.Drawing.Size(0, 12);
            this.lbAccGroup.TabIndex = 25;
            // 
            // lbAccNoFormat
            // 
            this.lbAccNoFormat.AutoSize = true;
            this.lbAccNoFormat.Location = new System.Drawing.Point(6, 66);
            this.lbAccNoFormat.Name = "lbAccNoFormat";
            this.lbAccNoFormat.Size = new System.Drawing.Size(133, 12);
            this.lbAccNoFormat.TabIndex = 25;
            this.lbAccNoFormat.Text = "格式：F00-0123456-0001";
            // 
            // lbMoveTo
            // 
            this.lbMoveTo.AutoSize = true;
            this.lbMoveTo.Location = new System.Drawing.Point(155, 44);
            this.lbMoveTo.Name = "lbMoveTo";
            this.lbMoveTo.Size = new System.Drawing.Size(17, 12);
            this.lbMoveTo.TabIndex = 13;
            this.lbMoveTo.Text = "←";
            // 
            // lbAccNo
            // 
            this.lbAccNo.AutoSize = true;
            this.lbAccNo.Location = new System.Drawing.Point(6, 19);
            this.lbAccNo.Name = "lbAccNo";
            this.lbAccNo.Size = new System.Drawing.Size(256, 12);
            this.lbAccNo.TabIndex = 13;
            this.lbAccNo.Text = "下單帳戶：( 券商ID-7碼 或 券商ID-7碼-4碼子帳)";
            // 
            // lbProVer
            // 
            this.lbProVer.AutoSize = true;
            this.lbProVer.Location = new System.Drawing.Point(8, 78);
            this.lbProVer.Name = "lbProVer";
            this.lbProVer.Size = new System.Drawing.Size(194, 36);
            this.lbProVer.TabIndex = 25;
            this.lbProVer.Text = "[專業版] 支援 [帳號群組] 下單,\r\n\r\n其他版本皆不支援 [帳號群組] 下單 !";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tpStrategy);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(262, 204);
            this.tabControl1.TabIndex = 3;
            // 
            // tpStrategy
            // 
            this.tpStrategy.Controls.Add(this.cbStrategyName);
            this.tpStrategy.Controls.Add(this.lbStrategy);
            this.tpStrategy.Controls.Add(this.lbProVer);
            this.tpStrategy.Location = new System.Drawing.Point(4, 22);
            this.tpStrategy.Name = "tpStrategy";
            this.tpStrategy.Padding = new System.Windows.Forms.Padding(3);
            this.tpStrategy.Size = new System.Drawing.Size(254, 178);
            this.tpStrategy.TabIndex = 2;
            this.tpStrategy.Text = "模組設定";
            this.tpStrategy.UseVisualStyleBackColor = true;
            // 
            // cbStrategyName
            // 
            this.cbStrategyName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStrategyName.FormattingEnabled = true;
            this.cbStrategyName.Location = new System.Drawing.Point(63, 29);
            this.cbStrategyName.Name = "cbStrategyName";
            this.cbStrategyName.Size = new System.Drawing.Size(171, 20);
            this.cbStrategyName.Sorted = true;
            this.cbStrategyName.TabIndex = 42;
            // 
            // lbStrategy
            // 
            this.lbStrategy.AutoSize = true;
            this.lbStrategy.Location = new System.Drawing.Point(8, 33);
            this.lbStrategy.Name = "lbStrategy";
            this.lbStrategy.Size = new System.Drawing.Size(53, 12);
            this.lbStrategy.TabIndex = 41;
            this.lbStrategy.Text = "模組名稱";
            // 
            // tabControl2
            // 
            this.tabControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl2.Controls.Add(this.tabPage1);
            this.tabControl2.Location = new System.Drawing.Point(2, 206);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(262, 217);
            this.tabControl2.TabIndex = 4;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.edStrategyName);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(254, 191);
            this.tabPage1.TabIndex = 2;
            this.tabPage1.Text = "策略設定";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // edStrategyName
            // 
            this.edStrategyName.Location = new System.Drawing.Point(61, 27);
            this.edStrategyName.Name = "edStrategyName";
            this.edStrategyName.Size = new System.Drawing.Size(171, 22);
            this.edStrategyName.TabIndex = 42;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 41;
            this.label1.Text = "策略名稱";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 78);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(217, 84);
            this.label2.TabIndex = 25;
            this.label2.Text = "策略名稱需要與KwaySignal訊號內\r\n綁定策略名稱相同\r\n(不使用此功能請將名稱留白)\r\n\r\n※使用此功能時請確保一個主圖商品\r\n只能對應一個圖表、一個KwaySignal策略\r\n名稱、一個上下架規則";
            // 
            // TraderAdditionalParamsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(714, 467);
            this.Controls.Add(this.tabControl2);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.tcSettings);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(730, 500);
            this.Name = "TraderAdditionalParamsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "委託模組設定";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.TraderAdditionalParamsForm_Load);
            this.tcSettings.ResumeLayout(false);
            this.tabAcc.ResumeLayout(false);
            this.tabAcc.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tpStrategy.ResumeLayout(false);
            this.tpStrategy.PerformLayout();
            this.tabControl2.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.ResumeLayout(false);
        }
    }    
}
