/*
 * A dialog collects a user's name, phone, e-mail, salesperson, problem category, description and a
 * set of brokers, then passes them to a MailSender that zips logs and sends them. The constructor
 * reads the settings and, for one MCKind, lays masked boxes over the phone and mail fields. It
 * then builds one selectable model per broker type and a checkable context menu bound to those
 * models. Any change to a model's Selected flag reprints the comma-joined names in tbBroker, and
 * ValidateData reads that text to require at least one broker. Uploading validates the fields,
 * fills the sender, optionally shows a preview, zips, sends, and closes with OK when sending
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.LogUpload;
using Core.UI;

namespace Core.Setting
{
    public partial class LogUploadForm : Form
    {

        /// <summary>
        /// Supplies the caption, log path, MCKind, setting type, title flag and broker connection
        /// info read by the constructor and Load.
        /// </summary>
        private BaseSetting _setting;

        /// <summary>
        /// One sender per form; Initialize points its OpenDialog callback at this form, and
        /// btnUpload_Click fills and sends it.
        /// </summary>
        private MailSender mailSender = new MailSender();

        private string caption = "";

        /// <summary>
        /// Write-only; replaces the path chosen in the constructor, and the value in effect at
        /// upload time is the one handed to setMailSender.
        /// </summary>
        internal string LogPath { set { logPath = value; } }
        private string logPath = "";

        /// <summary>
        /// Chooses whether the masked phone and mail boxes are used and whether Load fetches the
        /// salesperson address.
        /// </summary>
        private MCKind mcKind;

        /// <summary>
        /// Filled by LoadBrokerList before InitializeContextMenu runs, because the menu creates one
        /// item per model at that moment and adds none later.
        /// </summary>
        private List<BrokerTypeInfoExtModel> _models = new List<BrokerTypeInfoExtModel>();

        private int rbtCheck
        {
            get
            {
                // Maps the radio buttons to 0 to 4 in this order; with rbtOrder checked the first
                // two tests fail and 2 is returned, and any case not matched falls to 4.
                return rbtLogin.Checked ? 0 : rbtQM.Checked ? 1 : rbtOrder.Checked ? 2 : rbtSetup.Checked ? 3 : 4;
            }
        }

        /// <summary>
        /// Shown by clicking tbBroker and closed by the select-all and clear-all handlers.
        /// </summary>
        private ContextMenuStrip _menu = null;

        private bool AutoInsertSales;

        /// <summary>
        /// Created only for XQPoolNightNoMultRadio and null otherwise, so every accessor tests both
        /// the kind and null.
        /// </summary>
        private VALRIVIASecretTextBox maskTxtMail;
        private VALRIVIASecretTextBox maskTxtTel;

        /// <summary>
        /// In masked mode the value comes from RealText instead of the visible box text.
        /// </summary>
        private string MailText
        {
            get
            {
                if (mcKind == MCKind.XQPoolNightNoMultRadio && maskTxtMail != null)
                    return maskTxtMail.RealText;
                else
                    return txtMail.Text;
            }
        }

        private string TelText
        {
            get
            {
                if (mcKind == MCKind.XQPoolNightNoMultRadio && maskTxtTel != null)
                    return maskTxtTel.RealText;
                else
                    return txtTel.Text;
            }
        }

        public LogUploadForm(BaseSetting setting)
        {
            // InitializeComponent must run first because the masked boxes copy the designer boxes'
            // properties, and Initialize needs _setting for the broker list.
            InitializeComponent();
            this._setting = setting;
            this.caption = _setting.MCTPCaption;
            // A null or empty LogPath falls back to DefaultLogPath.
            this.logPath = string.IsNullOrEmpty(_setting.LogPath) ? _setting.DefaultLogPath : _setting.LogPath;
            this.mcKind = _setting.MultiChartsKind;

            InitializeMailTextBox();
            InitializeTelTextBox();

            //UAT_0056、UAT_0057新增標題
            this.Text = "【" + _setting.TitleFlag + "】" + this.Text;
            Initialize();
        }


        #region EColor

        /// <summary>
        /// Copies txtMail's layout, tab order and text onto a new masked box, puts it in the same
        /// parent, and hides txtMail so the masked box is the one the user sees and edits.
        /// </summary>
        private void InitializeMailTextBox()
        {
            if (mcKind != MCKind.XQPoolNightNoMultRadio)
                return;

            maskTxtMail = new VALRIVIASecretTextBox();
            maskTxtMail.Font = txtMail.Font;
            maskTxtMail.Location = txtMail.Location;
            maskTxtMail.Margin = txtMail.Margin;
            maskTxtMail.Name = "maskTxtMail";
            maskTxtMail.Size = txtMail.Size;
            maskTxtMail.TabIndex = txtMail.TabIndex;
            maskTxtMail.Anchor = txtMail.Anchor;
            maskTxtMail.Dock = txtMail.Dock;
            maskTxtMail.Enabled = txtMail.Enabled;
            maskTxtMail.RightToLeft = txtMail.RightToLeft;
            maskTxtMail.TextAlign = txtMail.TextAlign;
            maskTxtMail.TabStop = txtMail.TabStop;
            maskTxtMail.RealText = txtMail.Text;
            maskTxtMail.MaskChar = '*';
            maskTxtMail.MaskSuffixLength = int.MaxValue;

            if (txtMail.Parent != null)
            {
                txtMail.Parent.Controls.Add(maskTxtMail);
                // Gives the new control txtMail's index in the parent's Controls collection so it
                // takes the same stacking position; when there is no parent the box is never
                // added.
                txtMail.Parent.Controls.SetChildIndex(maskTxtMail, txtMail.Parent.Controls.GetChildIndex(txtMail));
            }

            txtMail.Hide();

        }

        /// <summary>
        /// Same replacement as the mail box, but with a suffix length of 4 instead of int.MaxValue.
        /// </summary>
        private void InitializeTelTextBox()
        {
            if (mcKind != MCKind.XQPoolNightNoMultRadio)
                return;

            maskTxtTel = new VALRIVIASecretTextBox();
            maskTxtTel.Font = txtTel.Font;
            maskTxtTel.Location = txtTel.Location;
            maskTxtTel.Margin = txtTel.Margin;
            maskTxtTel.Name = "maskTxtTel";
            maskTxtTel.Size = txtTel.Size;
            maskTxtTel.TabIndex = txtTel.TabIndex;
            maskTxtTel.Anchor = txtTel.Anchor;
            maskTxtTel.Dock = txtTel.Dock;
            maskTxtTel.Enabled = txtTel.Enabled;
            maskTxtTel.RightToLeft = txtTel.RightToLeft;
            maskTxtTel.TextAlign = txtTel.TextAlign;
            maskTxtTel.TabStop = txtTel.TabStop;
            maskTxtTel.RealText = txtTel.Text;
            maskTxtTel.MaskChar = '*';
            maskTxtTel.MaskSuffixLength = 4;

            if (txtTel.Parent != null)
            {
                txtTel.Parent.Controls.Add(maskTxtTel);
                txtTel.Parent.Controls.SetChildIndex(maskTxtTel, txtTel.Parent.Controls.GetChildIndex(txtTel));
            }

            txtTel.Hide();

        }

        /// <summary>
        /// Used by ValidateData so focus lands on whichever phone or mail box is visible.
        /// </summary>
        private void FocusMailTextBox()
        {
            if (mcKind == MCKind.XQPoolNightNoMultRadio && maskTxtMail != null)
                maskTxtMail.Focus();
            else
                txtMail.Focus();
        }

        private void FocusTelTextBox()
        {
            if (mcKind == MCKind.XQPoolNightNoMultRadio && maskTxtTel != null)
                maskTxtTel.Focus();
            else
                txtTel.Focus();
        }

        /// <summary>
        /// In masked mode both the stored RealText and the displayed text are cleared.
        /// </summary>
        private void ResetMailTextBox()
        {
            if (mcKind == MCKind.XQPoolNightNoMultRadio && maskTxtMail != null)
            {
                maskTxtMail.RealText = "";
                maskTxtMail.ResetText();
            }
            else
            {
                txtMail.ResetText();
            }
        }

        private void ResetTelTextBox()
        {
            if (mcKind == MCKind.XQPoolNightNoMultRadio && maskTxtTel != null)
            {
                maskTxtTel.RealText = "";
                maskTxtTel.ResetText();
            }
            else
            {
                txtTel.ResetText();
            }
        }

        #endregion

        private void Initialize()
        {
            // Lets the sender display this form modally through its callback.
            mailSender.OpenDialog = () => { this.ShowDialog(); };
            LoadBrokerList();
            InitializeContextMenu();
            PrintBrokerList();
        }

        private void InitializeContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            // Keeps the menu open while items are toggled; see OnMenuClosing.
            menu.Closing += this.OnMenuClosing;

            ToolStripMenuItem selectAll = new ToolStripMenuItem("全選");
            selectAll.Click += this.SelectAll;
            menu.Items.Add(selectAll);

            ToolStripMenuItem clearAll = new ToolStripMenuItem("全取消");
            clearAll.Click += this.ClearAll;
            menu.Items.Add(clearAll);

            ToolStripSeparator sep = new ToolStripSeparator();
            menu.Items.Add(sep);

            foreach (var m in _models)
            {
                var item = new BindableToolStripMenuItem();
                item.Text = m.Name;
                item.CheckOnClick = true;
                // Two-way binding with OnPropertyChanged: a click sets the model's Selected at
                // once, and setting Selected in code updates the checkmark through
                // PropertyChanged.
                item.DataBindings.Add("Checked", m, "Selected", false, DataSourceUpdateMode.OnPropertyChanged);
                item.Tag = m;
                // Each checkmark change reprints tbBroker, including changes that start from
                // SelectAll or ClearAll.
                item.CheckedChanged += this.OnMenuItemCheckedChanged;
                // While the pointer is over the item, its own drop-down does not auto-close.
                item.MouseEnter += (o, e) => { item.DropDown.AutoClose = false; };
                item.MouseLeave += (o, e) => { item.DropDown.AutoClose = true; };
                menu.Items.Add(item);
            }

            _menu = menu;
        }

        private void OnMenuClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Only closes caused by an item click are cancelled, so several brokers can be toggled
            // in one opening; clicking elsewhere or calling Close still shuts the menu.
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }
        }

        private void OnMenuItemCheckedChanged(object sender, EventArgs e)
        {
            PrintBrokerList();
        }

        private void SelectAll(object sender, EventArgs e)
        {
            // Setting each model raises PropertyChanged, the bound items update their checkmarks,
            // and their CheckedChanged handlers reprint the list.
            foreach (var m in _models)
            {
                m.Selected = true;
            }
            _menu.Close();
        }

        private void ClearAll(object sender, EventArgs e)
        {
            foreach (var m in _models)
            {
                m.Selected = false;
            }
            _menu.Close();
        }

        private void LoadBrokerList()
        {
            // Clearing first prevents duplicates if the list is loaded again.
            this._models.Clear();

            var manager = BrokerManager.Manager;
            BrokerTypeInfo[] infos = null;
            // Stock settings use the stock broker types; any other setting type uses the future
            // types.
            if (_setting.Type == SettingType.Stock)
                infos = manager.StockTypeInfos;
            else
                infos = manager.FutureTypeInfos;

            foreach (var info in infos)
            {
                this._models.Add(new BrokerTypeInfoExtModel(info));
            }

            // With exactly one broker it is preselected, so validation can pass without opening
            // the menu.
            if (this._models.Count == 1)
                this._models[0].Selected = true;
        }

        /// <summary>
        /// Joins the selected names with ", "; with A and C selected out of A, B and C it writes
        /// "A, C", and with none it writes an empty string.
        /// </summary>
        private void PrintBrokerList()
        {
            StringBuilder sb = new StringBuilder();

            string delim = "";
            foreach (var o in _models)
            {
                if (o.Selected)
                {
                    sb.Append(delim);
                    sb.Append(o.Name);
                    delim = ", ";
                }
            }

            tbBroker.Text = sb.ToString();
        }

        /// <summary>
        /// Checks run in a fixed order: name, phone, mail, description, mail format, broker. The
        /// first failure shows a message, focuses that field and returns false.
        /// </summary>
        private bool ValidateData()
        {
            Regex objRegExp = new System.Text.RegularExpressions.Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
            if (string.IsNullOrEmpty(txtName.Text))
            {
                MessageBox.Show("請輸入姓名", caption);
                txtName.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(TelText))
            {
                MessageBox.Show("請輸入聯絡電話", caption);
                FocusTelTextBox();
                return false;
            }
            else if (string.IsNullOrEmpty(MailText))
            {
                MessageBox.Show("請輸入聯絡e-mail", caption);
                FocusMailTextBox();
                return false;
            }
            else if (string.IsNullOrEmpty(this.txtDescript.Text))
            {
                MessageBox.Show("請輸入問題描述", caption);
                this.txtDescript.Focus();
                return false;
            }
            else if (!objRegExp.IsMatch(MailText) && !string.IsNullOrEmpty(MailText))
            {
                MessageBox.Show("輸入的郵件格式不符", caption);
                FocusMailTextBox();
                return false;
            }
            else if (string.IsNullOrEmpty(this.tbBroker.Text))
            {
                MessageBox.Show("請至少選擇一家券商", caption);
                this.tbBroker.Focus();
                return false;
            }

            return true;
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            bool BoolSend = true;
            if (ValidateData())
            {
                // Types of the selected brokers, kept in model order.
                Type[] types = _models.Where(o => o.Selected).Select(o => o.Type).ToArray();
                mailSender.setMailSender(txtName.Text, TelText, MailText, txtSalesperson.Text, this.rbtCheck, mcKind,
                    this.txtDescript.Text, false, this.logPath, this.caption, types, Icon,
                    (mcKind != MCKind.XQ), false); //根據多盤類型切換"指定日期區間"是否顯示
                // If the sender reports it is already sending, the click does nothing further.
                if (mailSender.mailState_ != enuMailState.Sending)
                {
                    if (!cbDontShow.Checked)
                    {
                        ShowMailForm LUFEmail = new ShowMailForm();
                        LUFEmail.Icon = this.Icon;
                        // A declined preview returns and leaves this form open with its input
                        // intact.
                        if (LUFEmail.ShowMailContent(mailSender, caption))
                        {
                            mailSender.zipFile();
                            BoolSend = mailSender.sendMail();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        mailSender.zipFile();
                        BoolSend = mailSender.sendMail();
                    }

                    // When sending fails, the form stays open so the user can retry.
                    if (BoolSend)
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Broker selection and the preview checkbox are not reset; the salesperson box is cleared
        /// only when Load has not locked it.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            txtName.ResetText();
            ResetMailTextBox();
            ResetTelTextBox();
            this.txtDescript.ResetText();
            if (!this.txtSalesperson.ReadOnly)
                this.txtSalesperson.ResetText();
            rbtOther.Checked = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void cbDontShow_CheckedChanged(object sender, EventArgs e)
        {
            //勾選不提示預覽直接傳送時，按鈕替換成[傳送]
            btnUpload.Text = cbDontShow.Checked ? "傳送" : "預覽";
        }

        private void tbBroker_MouseClick(object sender, MouseEventArgs e)
        {
            if (_models.Count > 0)
            {
                // The menu opens relative to tbBroker at y equal to the box height, just below its
                // bottom edge.
                this._menu.Show(this.tbBroker, this.tbBroker.TextLength, this.tbBroker.Height);
            }
            else
                MessageBox.Show("無券商Log需要額外上傳");
        }

        private void LogUploadForm_Load(object sender, EventArgs e)
        {
            // Capital is the only kind for which the salesperson lookup below runs.
            if (mcKind == MCKind.Capital)
                AutoInsertSales = true;

            if (AutoInsertSales && mcKind == MCKind.Capital)
            {
                string MailStr;
                // Looks up the address for the first broker connection's ID; on success the box is
                // filled and locked, otherwise the out value is shown as the message.
                if (CapitalSalesGetter.GetSalesMail(_setting.BrokerConnectInformations[0].ID, out MailStr))
                {
                    txtSalesperson.Text = MailStr;
                    txtSalesperson.ReadOnly = true;
                }
                else
                {
                    MessageBox.Show(MailStr);
                }
            }
        }

        /// <summary>
        /// 在CheckBox勾選與顯示BindableToolStripMenu
        /// 用來實現選單項目可以多選
        /// </summary>
        private class BindableToolStripMenuItem : ToolStripMenuItem, IBindableComponent
        {
            /// <summary>
            /// Menu items are not Controls, so each one keeps its own binding context, created on
            /// first use, for its bindings to resolve against.
            /// </summary>
            private BindingContext bindingContext;
            [Browsable(false)]
            public BindingContext BindingContext
            {
                get
                {
                    if (bindingContext == null)
                    {
                        bindingContext = new BindingContext();
                    }
                    return bindingContext;
                }
                set
                {
                    bindingContext = value;
                }
            }

            /// <summary>
            /// Created on first access and tied to this item, so DataBindings.Add in
            /// InitializeContextMenu always has a collection to use.
            /// </summary>
            private ControlBindingsCollection dataBindings;
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public ControlBindingsCollection DataBindings
            {
                get
                {
                    if (dataBindings == null)
                    {
                        dataBindings = new ControlBindingsCollection(this);
                    }
                    return dataBindings;
                }
            }
        }

        /// <summary>
        /// Wraps a broker type with a Selected flag for the bound menu items; PropertyChanged fires
        /// on every set, even when the value is unchanged.
        /// </summary>
        private class BrokerTypeInfoExtModel : INotifyPropertyChanged
        {
            private BrokerTypeInfo _info;
            public string Name { get { return _info.Name; } }
            public Type Type { get { return _info.Type; } }

            private bool _selected;
            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    }
                }
            }

            public BrokerTypeInfoExtModel(BrokerTypeInfo info)
            {
                this._info = info;
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
