/*
 * Shows and edits alarm state: one grid row per order group and one per account, fetched from the
 * alarm manager, plus a panel of notification options bound to a private view model. The form
 * opens read-only. Modify unlocks editing; Save and Clear-all copy the view-model values into the
 * alarm setting and persist them through the base setting; Cancel reloads everything. Changes to
 * the view model raise a dirty flag that is checked on close, and closing only hides the form so
 * the same instance can be shown again.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core.Setting.Alarm;
using Core.Setting.Tools;

namespace Core.Setting
{
    public partial class AlarmSettingForm : Form
    {
        private BaseSetting _setting;
        private AlarmSetting _alarmSetting;
        private AlarmManager _alarmManager;

        private OrderGroupList.OrderGroupList _orderGroupList;

        private OpenFileDialog _fileDialog = new OpenFileDialog();
        private BackgroundPlayer _testSoundPlayer;

        private AlarmWayViewModel _alarmWayModel = new AlarmWayViewModel();
        private BindingList<OrderAlarmInfo> _orderAlarms = new BindingList<OrderAlarmInfo>();
        private BindingList<AccountAlarmInfo> _acctAlarms = new BindingList<AccountAlarmInfo>();

        private BindingSource _dgvOrderAlarmSource = new BindingSource();
        private BindingSource _dgvAccountAlarmSource = new BindingSource();

        private bool _isSettingChanged = false;

        /// <summary>
        /// Caches the alarm setting, manager and order-group list from the passed setting, so it
        /// must already hold them. InitializeComponent has to run before the Initialize* calls
        /// because they configure designer-created controls.
        /// </summary>
        public AlarmSettingForm(BaseSetting setting)
        {
            _setting = setting;
            _alarmSetting = _setting.AlarmSetting;
            _alarmManager = _setting.AlarmManager;
            _orderGroupList = _setting.OrderGroupList;
            _testSoundPlayer = new BackgroundPlayer();
            
            InitializeComponent();

            InitializeDgvOrderAlarm();
            InitializeDgvAccountAlarm();
            InitializeAlarmWay();

            this.Text = "【" + _setting.TitleFlag + "】" + this.Text;
        }

        #region 初始方法

        /// <summary>
        /// AutoGenerateColumns is off, so only the designer columns appear, each tied by
        /// DataPropertyName to a property of the row type. The grid reads through a BindingSource
        /// over a BindingList, so clearing and refilling the list refreshes the grid without
        /// rebinding.
        /// </summary>
        private void InitializeDgvOrderAlarm()
        {
            dgvOrderAlarm.AutoGenerateColumns = false;
            dgvOrderAlarm.DataSource = _dgvOrderAlarmSource;
            _dgvOrderAlarmSource.DataSource = _orderAlarms;

            dgvColumn_oEnabled.DataPropertyName = "Enable";
            dgvColumn_oName.DataPropertyName = "OrderGroupName";
            dgvColumn_oTimes.DataPropertyName = "OrderCount";
            dgvColumn_oMaxTimes.DataPropertyName = "OrderLimit";
            dgvColumn_oLOT.DataPropertyName = "QtyCount";
            dgvColumn_oMaxLOT.DataPropertyName = "QtyLimit";
            dgvColumn_oRejection.DataPropertyName = "RefuseCount";
            dgvColumn_oMaxRejection.DataPropertyName = "RefuseLimit";
            dgvColumn_oMidnightReset.DataPropertyName = "MidnightClear";
        }

        /// <summary>
        /// Same wiring as the order grid, except the name column binds to Account instead of
        /// OrderGroupName.
        /// </summary>
        private void InitializeDgvAccountAlarm()
        {
            dgvAccountAlarm.AutoGenerateColumns = false;
            dgvAccountAlarm.DataSource = _dgvAccountAlarmSource;
            _dgvAccountAlarmSource.DataSource = _acctAlarms;

            dgvColumn_aEnabled.DataPropertyName = "Enable";
            dgvColumn_aName.DataPropertyName = "Account";
            dgvColumn_aTimes.DataPropertyName = "OrderCount";
            dgvColumn_aMaxTimes.DataPropertyName = "OrderLimit";
            dgvColumn_aLOT.DataPropertyName = "QtyCount";
            dgvColumn_aMaxLOT.DataPropertyName = "QtyLimit";
            dgvColumn_aRejection.DataPropertyName = "RefuseCount";
            dgvColumn_aMaxRejection.DataPropertyName = "RefuseLimit";
            dgvColumn_aMidnightReset.DataPropertyName = "MidnightClear";
        }

        /// <summary>
        /// Subscribing to PropertyChanged first means every later assignment to the view model
        /// marks the form dirty. Numeric and text fields push values only when the control
        /// validates, for example on losing focus. Check boxes push on every click.
        /// </summary>
        private void InitializeAlarmWay()
        {
            _alarmWayModel.PropertyChanged += OnViewModelPropertyChanged;

            edNotifyCountReject.DataBindings.Add("Value", _alarmWayModel, 
                "FuseValue", false, DataSourceUpdateMode.OnValidation);
            edCurNotifyCount.DataBindings.Add("Value", _alarmWayModel,
                "AlarmCount", false, DataSourceUpdateMode.OnValidation);

            cbNotifySound.DataBindings.Add("Checked", _alarmWayModel,
                "NoticeVoice", false, DataSourceUpdateMode.OnPropertyChanged);
            edSoundFile.DataBindings.Add("Text", _alarmWayModel,
                "VoicePath", false, DataSourceUpdateMode.OnValidation);
            cbNotifyAPP.DataBindings.Add("Checked", _alarmWayModel,
                "SendApp", false, DataSourceUpdateMode.OnPropertyChanged);
        }

        #endregion

        /// <summary>
        /// LoadSetting runs here rather than in the constructor, so the grids are filled only when
        /// the form is first loaded.
        /// </summary>
        private void AlarmSettingForm_Load(object sender, EventArgs e)
        {
            LoadSetting();
            SwitchEditMode(false);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SettingChanged();
        }

        #region 讀寫個別設定

        private void LoadAlarmWaySetting()
        {
            _alarmWayModel.FuseValue = _alarmSetting.FuseValue;
            _alarmWayModel.AlarmCount = _alarmSetting.AlarmCount;
            _alarmWayModel.NoticeVoice = _alarmSetting.NoticeVoice;
            _alarmWayModel.VoicePath = _alarmSetting.VoicePath;
            _alarmWayModel.SendApp = _alarmSetting.SendApp;
        }

        private void WriteAlarmWaySetting()
        {
            _alarmSetting.FuseValue = _alarmWayModel.FuseValue;
            _alarmSetting.AlarmCount = _alarmWayModel.AlarmCount;
            _alarmSetting.NoticeVoice = _alarmWayModel.NoticeVoice;
            _alarmSetting.VoicePath = _alarmWayModel.VoicePath;
            _alarmSetting.SendApp = _alarmWayModel.SendApp;
        }

        /// <summary>
        /// Asks the manager for the current alarm rows of every account key in the setting's
        /// account list. The bound list is refilled in place.
        /// </summary>
        private void LoadAccountAlarmSetting()
        {
            var allAccounts = _setting.AccList;
            var accountAlarms = _alarmManager.GetCurrentAccountAlarm(allAccounts.Select(a => a.AccKey));

            _acctAlarms.Clear();
            foreach (var acctAlarmInfo in accountAlarms)
            {
                _acctAlarms.Add(acctAlarmInfo);
            }
        }

        /// <summary>
        /// Asks the manager for the current alarm rows of every order-group key and refills the
        /// bound list in place.
        /// </summary>
        private void LoadOrderAlarmSetting()
        {
            var allOrderGroupKeys = _orderGroupList.Keys;
            var moduleAlarms = _alarmManager.GetCurrentOrderAlarm(allOrderGroupKeys);

            _orderAlarms.Clear();
            foreach (var moduleAlarmInfo in moduleAlarms)
            {
                _orderAlarms.Add(moduleAlarmInfo);
            }
        }

        #endregion

        #region 設定目標

        /// <summary>
        /// Loading assigns every view-model property, and each assignment raises the dirty flag, so
        /// ResetSettingChanged must come last or a freshly loaded form would prompt on close.
        /// </summary>
        private void LoadSetting()
        {
            LoadOrderAlarmSetting();
            LoadAccountAlarmSetting();
            LoadAlarmWaySetting();
            ResetSettingChanged();
        }

        /// <summary>
        /// Only the notification fields are copied back. Grid rows are the objects returned by the
        /// manager, and nothing here copies them.
        /// </summary>
        private void WriteSetting()
        {
            WriteAlarmWaySetting();
            ResetSettingChanged();
        }

        /// <summary>
        /// In read-only mode only Modify and Clear-all are shown. In edit mode only Save and Cancel
        /// are shown, the notification group and the grids become editable, and the minimize box is
        /// hidden.
        /// </summary>
        private void SwitchEditMode(bool enable)
        {
            gbNotify.Enabled = enable;
            lbTips.Visible = enable;
            btnModify.Visible = !enable;
            btnClrAll.Visible = !enable;

            btnSave.Visible = enable;
            btnCancel.Visible = enable;

            this.MinimizeBox = !enable;
            dgvOrderAlarm.ReadOnly = !enable;
            dgvAccountAlarm.ReadOnly = !enable;
        }

        /// <summary>
        /// Calls Clear on every grid row, then sets the fuse value to 1 and the alarm count to 0.
        /// Both assignments mark the form dirty until the following WriteSetting resets the flag.
        /// </summary>
        private void Zeroing()
        {
            foreach (var moduleAlarm in _orderAlarms)
            {
                moduleAlarm.Clear();
            }

            foreach (var accountAlarm in _acctAlarms)
            {
                accountAlarm.Clear();
            }

            _alarmWayModel.FuseValue = 1;
            _alarmWayModel.AlarmCount = 0;
        }

        #endregion 

        #region 處理設定是否有變更

        private void SettingChanged()
        {
            _isSettingChanged = true;
        }

        private void ResetSettingChanged()
        {
            _isSettingChanged = false;
        }

        /// <summary>
        /// Returns true when nothing is pending or the user chose to save. Returns false when the
        /// user declines. Declining neither saves nor discards anything, so the dirty flag stays
        /// set.
        /// </summary>
        private bool CheckAndSaveSettingChanged()
        {
            if (!_isSettingChanged)
                return true;
            
            if (MessageBox.Show("您有尚未儲存的變更，儲存並繼續？", "資料遺失警告", MessageBoxButtons.YesNo)
                == DialogResult.Yes)
            {
                WriteSetting();
                SaveSetting();
                return true;
            }

            return false;
        }

        #endregion

        #region ButtonEvent

        private void btnModify_Click(object sender, EventArgs e)
        {
            SwitchEditMode(true);
        }

        /// <summary>
        /// Works in either mode and persists right away, without switching to edit mode.
        /// </summary>
        private void btnClrAll_Click(object sender, EventArgs e)
        {
            Zeroing();
            WriteSetting();
            SaveSetting();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            WriteSetting();
            SaveSetting();

            SwitchEditMode(false);
        }

        private void SaveSetting()
        {
            _setting.SaveAlarm();
        }

        /// <summary>
        /// Reloading from the manager and setting overwrites unsaved view-model edits and resets
        /// the dirty flag.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            LoadSetting();
            SwitchEditMode(false);
        }

        #endregion

        #region 聲音檔

        /// <summary>
        /// The dialog starts at the current path. Cancelling the dialog leaves the path unchanged.
        /// A chosen file goes through the view model, so it updates the bound text box and marks
        /// the form dirty.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            _fileDialog.Title = "請選擇一個聲音檔";
            _fileDialog.Filter = "Wav Files(*.wav)|*.wav|All Files(*.*)|*.*";
            _fileDialog.FileName = _alarmWayModel.VoicePath;

            if (_fileDialog.ShowDialog(ParentForm) == DialogResult.OK)
            {
                _alarmWayModel.VoicePath = _fileDialog.FileName;
            }
        }

        /// <summary>
        /// Does nothing if the path does not point to an existing file. The button's image index
        /// doubles as play state: 0 is the play image and starts playback, switching to 1, the stop
        /// image. Any other index stops playback and restores index 0.
        /// </summary>
        private void btnPlay_Click(object sender, EventArgs e)
        {
            if (!File.Exists(_alarmWayModel.VoicePath))
                return;

            if (btnPlay.ImageIndex == 0)
            {
                btnPlay.ImageIndex = 1;
                if (!_testSoundPlayer.Play(_alarmWayModel.VoicePath))
                {
                    ShowPlayException();
                    return;
                }
            }
            else
            {
                _testSoundPlayer.Stop();
                btnPlay.ImageIndex = 0;
            }
        }

        #endregion

        /// <summary>
        /// Closing is always cancelled. The form is hidden when there is nothing to save or the
        /// user saves, and stays open when the user declines.
        /// </summary>
        private void AlarmSettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;

            if(CheckAndSaveSettingChanged())
                this.Visible = false;
        }

        /// <summary>
        /// Shows a message only when the player recorded an exception. Otherwise a failed Play
        /// shows nothing.
        /// </summary>
        private void ShowPlayException()
        {
            if (_testSoundPlayer.PlayException != null)
            {
                MessageBox.Show(ParentForm, _testSoundPlayer.PlayException.Message, "音效播放失敗", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 警示頁面的 ViewModel
        /// </summary>
        private class AlarmWayViewModel : AViewModelBase
        {
            /// <summary>
            /// The fuse value defaults to 1, the same value Zeroing restores.
            /// </summary>
            private uint _fuseValue = 1;
            private uint _alarmCount;
            private string _voicePath = "";
            private bool _noticeVoice;
            private bool _sendApp;

            /// <summary>
            /// Every setter raises PropertyChanged even when the value is unchanged. Reassigning
            /// the same value still marks the form dirty.
            /// </summary>
            public uint AlarmCount
            {
                get { return _alarmCount; }
                set
                {
                    _alarmCount = value;
                    OnPropertyChanged("AlarmCount");
                }
            }

            public uint FuseValue
            {
                get { return _fuseValue; }
                set
                {
                    _fuseValue = value;
                    OnPropertyChanged("FuseValue");
                }
            }

            public bool NoticeVoice
            {
                get { return _noticeVoice; }
                set
                {
                    _noticeVoice = value;
                    OnPropertyChanged("NoticeVoice");
                }
            }

            public string VoicePath
            {
                get { return _voicePath; }
                set
                {
                    _voicePath = value;
                    OnPropertyChanged("VoicePath");
                }
            }

            public bool SendApp
            {
                get { return _sendApp; }
                set
                {
                    _sendApp = value;
                    OnPropertyChanged("SendApp");
                }
            }
        }
    }
}
