/*
 * Edits two groups of settings held by a BaseSetting, general options and log options, through two
 * small view models bound to the form's controls. Loading copies values from the settings object
 * into a model, and any later model property change marks that group dirty, which enables its save
 * and undo buttons. Saving writes the model back, clears the flag, calls
 * BaseSetting.SyncConnectInformationTimeJobs and persists through SaveRegistry, while undo reloads
 * from the settings. Switching tabs or closing the form first asks to save pending changes and
 * cancels the action if the user declines.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Core.Setting
{
    /// <summary>
    /// 系統設定頁面
    /// </summary>
    public partial class CommonSettingForm : Form
    {
        /// <summary>
        /// Subscribers get the general settings object after WriteCommonSetting has filled it,
        /// whether saved by button or by the unsaved-changes prompt.
        /// </summary>
        public delegate void SettingChange(CommonSetting setting);
        /// <summary>
        /// 修改下單參數
        /// </summary>
        public event SettingChange OnCommonSettingChange;

        private BaseSetting _setting;
        /// <summary>
        /// Taken from _setting.Common once in the constructor; WriteCommonSetting writes the
        /// general values into this field.
        /// </summary>
        private CommonSetting _commonSetting;

        private bool _isCommonSettingChanged = false;
        /// <summary>
        /// Set through this property rather than the field so the save and undo buttons of the
        /// general tab stay enabled exactly while changes are pending.
        /// </summary>
        private bool _IsCommonSettingChanged
        {
            get
            {
                return _isCommonSettingChanged;
            }

            set
            {
                _isCommonSettingChanged = value;
                btnCmSave.Enabled = value;
                btnCmCancel.Enabled = value;
            }
        }
        private bool _isLogSettingChanged = false;
        /// <summary>
        /// Same pattern as the general flag, driving the log tab's save and undo buttons.
        /// </summary>
        private bool _IsLogSettingChanged
        {
            get
            {
                return _isLogSettingChanged;
            }

            set
            {
                _isLogSettingChanged = value;
                btnLsSave.Enabled = value;
                btnLsCancel.Enabled = value;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="setting"></param>
        public CommonSettingForm(BaseSetting setting)
        {
            _setting = setting;
            _commonSetting = _setting.Common;
            // Must run before the binding calls, because the controls they bind to are created
            // here.
            InitializeComponent();
            BindingCommonModel();
            BindingLogModel();
            // Prefixes the designer title, e.g. TitleFlag "A" gives "【A】一般參數設定".
            this.Text = "【" + _setting.TitleFlag + "】" + this.Text;
        }

        #region
        /// <summary>
        /// Field initializers give non-null instances; the binding methods detach from them and
        /// replace them, so the controls end up bound to the replacements.
        /// </summary>
        private CommonSettingModel _commonModel = new CommonSettingModel();
        private LogSettingModel _logModel = new LogSettingModel();

        private void BindingCommonModel()
        {
            if (_commonModel != null)
            {
                _commonModel.PropertyChanged -= OnCommonChanged;
            }
            _commonModel = new CommonSettingModel();
            _commonModel.PropertyChanged += OnCommonChanged;

            // OnPropertyChanged pushes each control change into the model at once, so its
            // PropertyChanged marks the group dirty without waiting for validation.
            cbDisconnectDeny.DataBindings.Add("Checked", _commonModel, "DisconnectDeny", false, DataSourceUpdateMode.OnPropertyChanged);
            cbChkOrderBfDisconn.DataBindings.Add("Checked", _commonModel, "CheckOrderDisconnect", false, DataSourceUpdateMode.OnPropertyChanged);
            cbIsCheckWashPriceRange.DataBindings.Add("Checked", _commonModel, "CheckWashPriceRange", false, DataSourceUpdateMode.OnPropertyChanged);
            udWashPriceRange.DataBindings.Add("Value", _commonModel, "WashPriceRange", false, DataSourceUpdateMode.OnPropertyChanged);
            cbSendApp.DataBindings.Add("Checked", _commonModel, "SendApp", false, DataSourceUpdateMode.OnPropertyChanged);
            cbVerifyOnStart.DataBindings.Add("Checked", _commonModel, "VerifyOnStart", false, DataSourceUpdateMode.OnPropertyChanged);
            // Keyboard edits in the numeric box are otherwise not committed until focus leaves, so
            // each key press forces the current value into the model.
            udWashPriceRange.KeyDown += OnWashPriceKeyDown;
        }
        private void OnWashPriceKeyDown(object sender, KeyEventArgs e)
        {
            udWashPriceRange.DataBindings["Value"].WriteValue();
        }

        private void BindingLogModel()
        {
            if (_logModel != null)
            {
                _logModel.PropertyChanged -= OnLogChanged;
            }
            _logModel = new LogSettingModel();
            _logModel.PropertyChanged += OnLogChanged;

            // These bindings are added once per call; calling this method again would add a second
            // binding for the same control property, which WinForms rejects.
            tbLogFilePath.DataBindings.Add("Text", _logModel, "LogFilePath", false, DataSourceUpdateMode.OnPropertyChanged);
            cbWriteWashLog.DataBindings.Add("Checked", _logModel, "WriteWashLog", false, DataSourceUpdateMode.OnPropertyChanged);
            udKeepDay.DataBindings.Add("Value", _logModel, "KeepDays", false, DataSourceUpdateMode.OnPropertyChanged);
            // Same forced write as for the price range box, so typing a keep-days value marks the
            // log group dirty.
            udKeepDay.KeyDown += OnNumberUpdownKeyDown;
        }

        private void OnNumberUpdownKeyDown(object sender, KeyEventArgs e)
        {
            udKeepDay.DataBindings["Value"].WriteValue();
        }

        private void OnCommonChanged(object sender, PropertyChangedEventArgs e)
        {
            CommonSettingChanged();
        }
        private void OnLogChanged(object sender, PropertyChangedEventArgs e)
        {
            LogSettingChanged();
        }

        private void CommonSettingForm_Load(object sender, EventArgs e)
        {
            // Refreshes the log and app-send values inside _setting first, since the two Load
            // methods below read them.
            _setting.LoadLogInformation();
            _setting.LoadAppSend();
            LoadCommonSetting();
            LoadLogSetting();
        }

        /// <summary>
        /// Returns true when nothing is pending or the user chose Yes and the pending groups were
        /// written and persisted once; returns false on No, leaving edits and dirty flags in place
        /// so callers can cancel their action.
        /// </summary>
        private bool CheckAndSaveSettingChanged()
        {
            if (!_IsCommonSettingChanged && !_IsLogSettingChanged)
            {
                return true;
            }
            if (MessageBox.Show("您有尚未儲存的變更，儲存並繼續？", "資料遺失警告", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                if (_IsCommonSettingChanged)
                {
                    WriteCommonSetting();
                    // Raised only for the general group, matching what the general save button
                    // does.
                    OnCommonSettingChange?.Invoke(_commonSetting);
                }
                if (_IsLogSettingChanged)
                {
                    WriteLogSetting();
                }
                SaveSetting();
                return true;
            }
            return false;
        }

        private void SaveSetting()
        {
            _setting.SaveRegistry();
        }
        #endregion

        #region Common setting
        private void LoadCommonSetting()
        {
            // Every assignment below raises PropertyChanged and marks the group dirty, so the
            // reset at the end must stay last or the form would open with save enabled.
            _commonModel.DisconnectDeny = _commonSetting.DisconnectDeny;
            _commonModel.CheckOrderDisconnect = _commonSetting.CheckOrderDisconnect;
            _commonModel.CheckWashPriceRange = _commonSetting.CheckWashPriceRange;
            _commonModel.WashPriceRange = _commonSetting.WashPriceRange;
            // The send-app box is loaded from AppSetting.AppSend, not from _commonSetting.SendApp.
            _commonModel.SendApp = _setting.AppSetting.AppSend;
            _commonModel.VerifyOnStart = _commonSetting.VerifyOnStart;
            ResetCommonSettingChanged();
        }

        /// <summary>
        /// Copies the model into the settings; SendApp goes to both _commonSetting and
        /// AppSetting.AppSend so the next LoadCommonSetting, which reads AppSend, shows the saved
        /// value.
        /// </summary>
        private void WriteCommonSetting()
        {
            _commonSetting.DisconnectDeny = _commonModel.DisconnectDeny;
            _commonSetting.CheckOrderDisconnect = _commonModel.CheckOrderDisconnect;
            _commonSetting.CheckWashPriceRange = _commonModel.CheckWashPriceRange;
            _commonSetting.WashPriceRange = _commonModel.WashPriceRange;
            _commonSetting.SendApp = _commonModel.SendApp;
            _commonSetting.VerifyOnStart = _commonModel.VerifyOnStart;
            _setting.AppSetting.AppSend = _commonModel.SendApp;
            ResetCommonSettingChanged();
            BaseSetting.SyncConnectInformationTimeJobs(_setting);
        }

        private void CommonSettingChanged()
        {
            _IsCommonSettingChanged = true;
        }

        private void ResetCommonSettingChanged()
        {
            _IsCommonSettingChanged = false;
        }

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, so assigning the
        /// same value still marks the group dirty.
        /// </summary>
        private class CommonSettingModel : AViewModelBase
        {
            private bool _disconnectDeny = false;
            public bool DisconnectDeny
            {
                get { return _disconnectDeny; }
                set
                {
                    _disconnectDeny = value;
                    OnPropertyChanged("DisconnectDeny");
                }
            }

            private bool _checkOrderDisconnect = false;
            public bool CheckOrderDisconnect
            {
                get { return _checkOrderDisconnect; }
                set
                {
                    _checkOrderDisconnect = value;
                    OnPropertyChanged("CheckOrderDisconnect");
                }
            }

            private bool _checkWashPriceRange = false;
            public bool CheckWashPriceRange
            {
                get { return _checkWashPriceRange; }
                set
                {
                    _checkWashPriceRange = value;
                    OnPropertyChanged("CheckWashPriceRange");
                }
            }

            /// <summary>
            /// Bound to a NumericUpDown whose decimal Value the binding converts to and from int;
            /// the control keeps its default 0 to 100 limits.
            /// </summary>
            private int _washPriceRange = 0;
            public int WashPriceRange
            {
                get { return _washPriceRange; }
                set
                {
                    _washPriceRange = value;
                    OnPropertyChanged("WashPriceRange");
                }
            }

            private bool _sendApp = false;
            public bool SendApp
            {
                get { return _sendApp; }
                set
                {
                    _sendApp = value;
                    OnPropertyChanged("SendApp");
                }
            }

            private bool _verifyOnStart = false;
            /// <summary>
            /// 啟動時驗證產品
            /// </summary>
            public bool VerifyOnStart
            {
                get { return _verifyOnStart; }
                set
                {
                    _verifyOnStart = value;
                    OnPropertyChanged("VerifyOnStart");
                }
            }
        }
        #endregion

        #region Log Setting 
        /// <summary>
        /// A null or empty stored path shows DefaultLogPath instead, e.g. LogPath "" displays the
        /// default, and a later save writes that default back as LogPath.
        /// </summary>
        private void LoadLogSetting()
        {
            _logModel.LogFilePath = String.IsNullOrEmpty(_setting.LogPath)
                                    ? _setting.DefaultLogPath
                                    : _setting.LogPath;
            _logModel.KeepDays = _setting.LogKeepDays;

            // As with the general group, the reset must follow these assignments because each one
            // marks the log group dirty.
            _logModel.WriteWashLog = _setting.WriteWashLog;
            ResetLogSettingChanged();
        }

        private void WriteLogSetting()
        {
            _setting.LogPath = _logModel.LogFilePath;
            _setting.LogKeepDays = _logModel.KeepDays;

            _setting.WriteWashLog = _logModel.WriteWashLog;
            ResetLogSettingChanged();
            BaseSetting.SyncConnectInformationTimeJobs(_setting);
        }
        private void LogSettingChanged()
        {
            _IsLogSettingChanged = true;
        }

        private void ResetLogSettingChanged()
        {
            _IsLogSettingChanged = false;
        }

        private class LogSettingModel : AViewModelBase
        {
            private string _logFilePath = "";
            public string LogFilePath
            {
                get { return _logFilePath; }
                set
                {
                    _logFilePath = value;
                    OnPropertyChanged("LogFilePath");
                }
            }
            /// <summary>
            /// The designer's initial value of 7 in the keep-days box is replaced by
            /// _setting.LogKeepDays when the form loads.
            /// </summary>
            private int _keepDays = 0;
            /// <summary>
            /// setting.LogKeepDays
            /// </summary>
            public int KeepDays
            {
                get { return _keepDays; }
                set
                {
                    _keepDays = value;
                    OnPropertyChanged("KeepDays");
                }
            }

            private bool _writeWashLog = false;

            public bool WriteWashLog
            {
                get { return _writeWashLog; }
                set
                {
                    _writeWashLog = value;
                    OnPropertyChanged("WriteWashLog");
                }
            }
        }
        #endregion

        #region btn event
        /// <summary>
        /// The settings object is filled before subscribers are notified, and persisted only after
        /// they have run.
        /// </summary>
        private void btnCmSave_Click(object sender, EventArgs e)
        {
            WriteCommonSetting();
            OnCommonSettingChange?.Invoke(_commonSetting);
            SaveSetting();
        }

        private void btnCmCancel_Click(object sender, EventArgs e)
        {
            // Discards model edits by reloading from the settings object, which also clears the
            // flag and disables both buttons.
            LoadCommonSetting();
        }

        private void btnLsSave_Click(object sender, EventArgs e)
        {
            WriteLogSetting();
            SaveSetting();
        }

        private void btnLsCancel_Click(object sender, EventArgs e)
        {
            LoadLogSetting();
        }
        private void btnFilePath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fDialog = new FolderBrowserDialog();
            // An empty box leaves the dialog's own starting folder.
            if (tbLogFilePath.Text != "")
            {
                fDialog.SelectedPath = tbLogFilePath.Text;
            }
            // The dialog result is not checked: on cancel SelectedPath still holds the preset, so
            // the box gets its previous text back.
            fDialog.ShowDialog();
            // Assigning Text flows through the binding into the model and marks the log group
            // dirty when the path differs.
            tbLogFilePath.Text = fDialog.SelectedPath;
        }
        #endregion

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Selecting fires before the switch, so cancelling keeps the current tab; the prompt
            // covers both groups, not just the tab being left.
            if (!CheckAndSaveSettingChanged())
            {
                e.Cancel = true;
            }
        }

        private void CommonSettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling here keeps the form open with unsaved edits intact.
            if (!CheckAndSaveSettingChanged())
            {
                e.Cancel = true;
            }
        }

        private void cbWriteWashLog_Click(object sender, EventArgs e)
        {
            // Marks the log group dirty on click, alongside the notification the Checked binding
            // raises.
            LogSettingChanged();
        }
    }
}
