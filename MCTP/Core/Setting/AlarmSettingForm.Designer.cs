namespace Core.Setting
{
    partial class AlarmSettingForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmSettingForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnClrAll = new System.Windows.Forms.Button();
            this.btnModify = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbTips = new System.Windows.Forms.Label();
            this.cbNotifyAPP = new System.Windows.Forms.CheckBox();
            this.btnOpen = new System.Windows.Forms.Button();
            this.playImages = new System.Windows.Forms.ImageList(this.components);
            this.btnPlay = new System.Windows.Forms.Button();
            this.edSoundFile = new System.Windows.Forms.TextBox();
            this.edCurNotifyCount = new System.Windows.Forms.NumericUpDown();
            this.edNotifyCountReject = new System.Windows.Forms.NumericUpDown();
            this.gbNotify = new System.Windows.Forms.GroupBox();
            this.lbNotifyCountTip = new System.Windows.Forms.Label();
            this.lbCurNotifyCount = new System.Windows.Forms.Label();
            this.lbNotifyCountReject = new System.Windows.Forms.Label();
            this.cbNotifySound = new System.Windows.Forms.CheckBox();
            this.spAlarm = new System.Windows.Forms.SplitContainer();
            this.gbModAlarm = new System.Windows.Forms.GroupBox();
            this.dgvOrderAlarm = new System.Windows.Forms.DataGridView();
            this.dgvColumn_oEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dgvColumn_oName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oTimes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oMaxTimes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oLOT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oMaxLOT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oRejection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oMaxRejection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_oMidnightReset = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.lbSymbolGroupTip = new System.Windows.Forms.Label();
            this.gbAccAlarm = new System.Windows.Forms.GroupBox();
            this.dgvAccountAlarm = new System.Windows.Forms.DataGridView();
            this.dgvColumn_aEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dgvColumn_aName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aTimes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aMaxTimes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aLOT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aMaxLOT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aRejection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aMaxRejection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvColumn_aMidnightReset = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.edCurNotifyCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.edNotifyCountReject)).BeginInit();
            this.gbNotify.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spAlarm)).BeginInit();
            this.spAlarm.Panel1.SuspendLayout();
            this.spAlarm.Panel2.SuspendLayout();
            this.spAlarm.SuspendLayout();
            this.gbModAlarm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOrderAlarm)).BeginInit();
            this.gbAccAlarm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAccountAlarm)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClrAll
            // 
            this.btnClrAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClrAll.Location = new System.Drawing.Point(757, 515);
            this.btnClrAll.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnClrAll.Name = "btnClrAll";
            this.btnClrAll.Size = new System.Drawing.Size(88, 41);
            this.btnClrAll.TabIndex = 11;
            this.btnClrAll.Text = "全部歸零";
            this.btnClrAll.UseVisualStyleBackColor = true;
            this.btnClrAll.Click += new System.EventHandler(this.btnClrAll_Click);
            // 
            // btnModify
            // 
            this.btnModify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnModify.Location = new System.Drawing.Point(663, 515);
            this.btnModify.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnModify.Name = "btnModify";
            this.btnModify.Size = new System.Drawing.Size(88, 41);
            this.btnModify.TabIndex = 10;
            this.btnModify.Text = "修改";
            this.btnModify.UseVisualStyleBackColor = true;
            this.btnModify.Click += new System.EventHandler(this.btnModify_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.BackColor = System.Drawing.Color.LightCoral;
            this.btnSave.Location = new System.Drawing.Point(663, 557);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(88, 41);
            this.btnSave.TabIndex = 12;
            this.btnSave.Text = "儲存";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(757, 557);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(88, 41);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lbTips
            // 
            this.lbTips.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTips.Location = new System.Drawing.Point(663, 495);
            this.lbTips.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbTips.Name = "lbTips";
            this.lbTips.Size = new System.Drawing.Size(182, 71);
            this.lbTips.TabIndex = 7;
            this.lbTips.Text = "●修改 [現在累計] 欄位,\n\u3000會立即生效, 無法取消!\n●上限為0, 表示該項不檢查!";
            // 
            // cbNotifyAPP
            // 
            this.cbNotifyAPP.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbNotifyAPP.AutoSize = true;
            this.cbNotifyAPP.Location = new System.Drawing.Point(441, 69);
            this.cbNotifyAPP.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cbNotifyAPP.Name = "cbNotifyAPP";
            this.cbNotifyAPP.Size = new System.Drawing.Size(96, 20);
            this.cbNotifyAPP.TabIndex = 9;
            this.cbNotifyAPP.Text = "使用APP通知";
            this.cbNotifyAPP.UseVisualStyleBackColor = true;
            this.cbNotifyAPP.Visible = false;
            // 
            // btnOpen
            // 
            this.btnOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpen.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOpen.ImageIndex = 2;
            this.btnOpen.ImageList = this.playImages;
            this.btnOpen.Location = new System.Drawing.Point(310, 63);
            this.btnOpen.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(74, 31);
            this.btnOpen.TabIndex = 6;
            this.btnOpen.Text = "瀏覽...";
            this.btnOpen.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // playImages
            // 
            this.playImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("playImages.ImageStream")));
            this.playImages.TransparentColor = System.Drawing.Color.Transparent;
            this.playImages.Images.SetKeyName(0, "Play");
            this.playImages.Images.SetKeyName(1, "Stop");
            this.playImages.Images.SetKeyName(2, "Open");
            // 
            // btnPlay
            // 
            this.btnPlay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPlay.ImageIndex = 0;
            this.btnPlay.ImageList = this.playImages;
            this.btnPlay.Location = new System.Drawing.Point(281, 63);
            this.btnPlay.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(27, 31);
            this.btnPlay.TabIndex = 5;
            this.btnPlay.UseVisualStyleBackColor = true;
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // edSoundFile
            // 
            this.edSoundFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.edSoundFile.Location = new System.Drawing.Point(90, 64);
            this.edSoundFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.edSoundFile.Name = "edSoundFile";
            this.edSoundFile.Size = new System.Drawing.Size(187, 23);
            this.edSoundFile.TabIndex = 4;
            // 
            // edCurNotifyCount
            // 
            this.edCurNotifyCount.Location = new System.Drawing.Point(394, 20);
            this.edCurNotifyCount.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.edCurNotifyCount.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
            this.edCurNotifyCount.Name = "edCurNotifyCount";
            this.edCurNotifyCount.Size = new System.Drawing.Size(83, 23);
            this.edCurNotifyCount.TabIndex = 2;
            // 
            // edNotifyCountReject
            // 
            this.edNotifyCountReject.Location = new System.Drawing.Point(164, 20);
            this.edNotifyCountReject.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.edNotifyCountReject.Name = "edNotifyCountReject";
            this.edNotifyCountReject.Size = new System.Drawing.Size(70, 23);
            this.edNotifyCountReject.TabIndex = 1;
            // 
            // gbNotify
            // 
            this.gbNotify.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gbNotify.Controls.Add(this.cbNotifyAPP);
            this.gbNotify.Controls.Add(this.btnOpen);
            this.gbNotify.Controls.Add(this.btnPlay);
            this.gbNotify.Controls.Add(this.edSoundFile);
            this.gbNotify.Controls.Add(this.edCurNotifyCount);
            this.gbNotify.Controls.Add(this.edNotifyCountReject);
            this.gbNotify.Controls.Add(this.lbNotifyCountTip);
            this.gbNotify.Controls.Add(this.lbCurNotifyCount);
            this.gbNotify.Controls.Add(this.lbNotifyCountReject);
            this.gbNotify.Controls.Add(this.cbNotifySound);
            this.gbNotify.Location = new System.Drawing.Point(5, 496);
            this.gbNotify.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.gbNotify.Name = "gbNotify";
            this.gbNotify.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.gbNotify.Size = new System.Drawing.Size(651, 108);
            this.gbNotify.TabIndex = 9;
            this.gbNotify.TabStop = false;
            this.gbNotify.Text = "超過上限時, 警示方式";
            // 
            // lbNotifyCountTip
            // 
            this.lbNotifyCountTip.AutoSize = true;
            this.lbNotifyCountTip.Location = new System.Drawing.Point(484, 28);
            this.lbNotifyCountTip.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbNotifyCountTip.Name = "lbNotifyCountTip";
            this.lbNotifyCountTip.Size = new System.Drawing.Size(161, 16);
            this.lbNotifyCountTip.TabIndex = 0;
            this.lbNotifyCountTip.Text = "累計警示次數, 僅能手動歸零!";
            // 
            // lbCurNotifyCount
            // 
            this.lbCurNotifyCount.AutoSize = true;
            this.lbCurNotifyCount.Location = new System.Drawing.Point(258, 28);
            this.lbCurNotifyCount.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbCurNotifyCount.Name = "lbCurNotifyCount";
            this.lbCurNotifyCount.Size = new System.Drawing.Size(118, 16);
            this.lbCurNotifyCount.TabIndex = 0;
            this.lbCurNotifyCount.Text = "現在累計已警示次數:";
            // 
            // lbNotifyCountReject
            // 
            this.lbNotifyCountReject.AutoSize = true;
            this.lbNotifyCountReject.Location = new System.Drawing.Point(7, 28);
            this.lbNotifyCountReject.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbNotifyCountReject.Name = "lbNotifyCountReject";
            this.lbNotifyCountReject.Size = new System.Drawing.Size(136, 16);
            this.lbNotifyCountReject.TabIndex = 0;
            this.lbNotifyCountReject.Text = "第幾次警示時, 拒絕委託:";
            // 
            // cbNotifySound
            // 
            this.cbNotifySound.AutoSize = true;
            this.cbNotifySound.Location = new System.Drawing.Point(7, 68);
            this.cbNotifySound.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cbNotifySound.Name = "cbNotifySound";
            this.cbNotifySound.Size = new System.Drawing.Size(77, 20);
            this.cbNotifySound.TabIndex = 3;
            this.cbNotifySound.Text = "警示音效:";
            this.cbNotifySound.UseVisualStyleBackColor = true;
            // 
            // spAlarm
            // 
            this.spAlarm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.spAlarm.Location = new System.Drawing.Point(1, 4);
            this.spAlarm.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.spAlarm.Name = "spAlarm";
            this.spAlarm.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spAlarm.Panel1
            // 
            this.spAlarm.Panel1.Controls.Add(this.gbModAlarm);
            // 
            // spAlarm.Panel2
            // 
            this.spAlarm.Panel2.Controls.Add(this.gbAccAlarm);
            this.spAlarm.Size = new System.Drawing.Size(848, 484);
            this.spAlarm.SplitterDistance = 182;
            this.spAlarm.SplitterWidth = 5;
            this.spAlarm.TabIndex = 8;
            // 
            // gbModAlarm
            // 
            this.gbModAlarm.Controls.Add(this.dgvOrderAlarm);
            this.gbModAlarm.Controls.Add(this.lbSymbolGroupTip);
            this.gbModAlarm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbModAlarm.Location = new System.Drawing.Point(0, 0);
            this.gbModAlarm.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.gbModAlarm.Name = "gbModAlarm";
            this.gbModAlarm.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.gbModAlarm.Size = new System.Drawing.Size(848, 182);
            this.gbModAlarm.TabIndex = 0;
            this.gbModAlarm.TabStop = false;
            this.gbModAlarm.Text = "模組警示設定";
            // 
            // dgvOrderAlarm
            // 
            this.dgvOrderAlarm.AllowUserToAddRows = false;
            this.dgvOrderAlarm.AllowUserToDeleteRows = false;
            this.dgvOrderAlarm.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOrderAlarm.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvColumn_oEnabled,
            this.dgvColumn_oName,
            this.dgvColumn_oTimes,
            this.dgvColumn_oMaxTimes,
            this.dgvColumn_oLOT,
            this.dgvColumn_oMaxLOT,
            this.dgvColumn_oRejection,
            this.dgvColumn_oMaxRejection,
            this.dgvColumn_oMidnightReset});
            this.dgvOrderAlarm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvOrderAlarm.Location = new System.Drawing.Point(4, 20);
            this.dgvOrderAlarm.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.dgvOrderAlarm.Name = "dgvOrderAlarm";
            this.dgvOrderAlarm.RowTemplate.Height = 24;
            this.dgvOrderAlarm.Size = new System.Drawing.Size(840, 158);
            this.dgvOrderAlarm.TabIndex = 1;
            // 
            // dgvColumn_oEnabled
            // 
            this.dgvColumn_oEnabled.HeaderText = "啟用警示";
            this.dgvColumn_oEnabled.Name = "dgvColumn_oEnabled";
            this.dgvColumn_oEnabled.Width = 45;
            // 
            // dgvColumn_oName
            // 
            this.dgvColumn_oName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dgvColumn_oName.HeaderText = "委託模組名稱";
            this.dgvColumn_oName.Name = "dgvColumn_oName";
            this.dgvColumn_oName.Width = 200;
            // 
            // dgvColumn_oTimes
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.dgvColumn_oTimes.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgvColumn_oTimes.HeaderText = "現在累計次數";
            this.dgvColumn_oTimes.Name = "dgvColumn_oTimes";
            this.dgvColumn_oTimes.Width = 80;
            // 
            // dgvColumn_oMaxTimes
            // 
            this.dgvColumn_oMaxTimes.HeaderText = "累計次數上限";
            this.dgvColumn_oMaxTimes.Name = "dgvColumn_oMaxTimes";
            this.dgvColumn_oMaxTimes.Width = 80;
            // 
            // dgvColumn_oLOT
            // 
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.dgvColumn_oLOT.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvColumn_oLOT.HeaderText = "現在累計口數";
            this.dgvColumn_oLOT.Name = "dgvColumn_oLOT";
            this.dgvColumn_oLOT.Width = 80;
            // 
            // dgvColumn_oMaxLOT
            // 
            this.dgvColumn_oMaxLOT.HeaderText = "累計口數上限";
            this.dgvColumn_oMaxLOT.Name = "dgvColumn_oMaxLOT";
            this.dgvColumn_oMaxLOT.Width = 80;
            // 
            // dgvColumn_oRejection
            // 
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.dgvColumn_oRejection.DefaultCellStyle = dataGridViewCellStyle3;
            this.dgvColumn_oRejection.HeaderText = "現在拒絕次數";
            this.dgvColumn_oRejection.Name = "dgvColumn_oRejection";
            this.dgvColumn_oRejection.Width = 80;
            // 
            // dgvColumn_oMaxRejection
            // 
            this.dgvColumn_oMaxRejection.HeaderText = "累計拒絕上限";
            this.dgvColumn_oMaxRejection.Name = "dgvColumn_oMaxRejection";
            this.dgvColumn_oMaxRejection.Width = 80;
            // 
            // dgvColumn_oMidnightReset
            // 
            this.dgvColumn_oMidnightReset.HeaderText = "每日00:00 歸零";
            this.dgvColumn_oMidnightReset.Name = "dgvColumn_oMidnightReset";
            this.dgvColumn_oMidnightReset.Width = 70;
            // 
            // lbSymbolGroupTip
            // 
            this.lbSymbolGroupTip.Location = new System.Drawing.Point(124, 0);
            this.lbSymbolGroupTip.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbSymbolGroupTip.Name = "lbSymbolGroupTip";
            this.lbSymbolGroupTip.Size = new System.Drawing.Size(702, 21);
            this.lbSymbolGroupTip.TabIndex = 0;
            this.lbSymbolGroupTip.Text = "※組合商品, 不列入 [模組警示] 的 [累計口數]。※重啟 [自動交易] 時歸零 = 自動交易啟動後[觸發第一筆委託時]";
            // 
            // gbAccAlarm
            // 
            this.gbAccAlarm.Controls.Add(this.dgvAccountAlarm);
            this.gbAccAlarm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbAccAlarm.Location = new System.Drawing.Point(0, 0);
            this.gbAccAlarm.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.gbAccAlarm.Name = "gbAccAlarm";
            this.gbAccAlarm.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.gbAccAlarm.Size = new System.Drawing.Size(848, 297);
            this.gbAccAlarm.TabIndex = 0;
            this.gbAccAlarm.TabStop = false;
            this.gbAccAlarm.Text = "帳戶警示設定";
            // 
            // dgvAccountAlarm
            // 
            this.dgvAccountAlarm.AllowUserToAddRows = false;
            this.dgvAccountAlarm.AllowUserToDeleteRows = false;
            this.dgvAccountAlarm.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAccountAlarm.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvColumn_aEnabled,
            this.dgvColumn_aName,
            this.dgvColumn_aTimes,
            this.dgvColumn_aMaxTimes,
            this.dgvColumn_aLOT,
            this.dgvColumn_aMaxLOT,
            this.dgvColumn_aRejection,
            this.dgvColumn_aMaxRejection,
            this.dgvColumn_aMidnightReset});
            this.dgvAccountAlarm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvAccountAlarm.Location = new System.Drawing.Point(4, 20);
            this.dgvAccountAlarm.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.dgvAccountAlarm.Name = "dgvAccountAlarm";
            this.dgvAccountAlarm.RowTemplate.Height = 24;
            this.dgvAccountAlarm.Size = new System.Drawing.Size(840, 273);
            this.dgvAccountAlarm.TabIndex = 0;
            // 
            // dgvColumn_aEnabled
            // 
            this.dgvColumn_aEnabled.HeaderText = "啟用警示";
            this.dgvColumn_aEnabled.Name = "dgvColumn_aEnabled";
            this.dgvColumn_aEnabled.Width = 45;
            // 
            // dgvColumn_aName
            // 
            this.dgvColumn_aName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dgvColumn_aName.HeaderText = "下單帳戶名稱";
            this.dgvColumn_aName.Name = "dgvColumn_aName";
            this.dgvColumn_aName.Width = 200;
            // 
            // dgvColumn_aTimes
            // 
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.dgvColumn_aTimes.DefaultCellStyle = dataGridViewCellStyle4;
            this.dgvColumn_aTimes.HeaderText = "現在累計次數";
            this.dgvColumn_aTimes.Name = "dgvColumn_aTimes";
            this.dgvColumn_aTimes.Width = 80;
            // 
            // dgvColumn_aMaxTimes
            // 
            this.dgvColumn_aMaxTimes.HeaderText = "累計次數上限";
            this.dgvColumn_aMaxTimes.Name = "dgvColumn_aMaxTimes";
            this.dgvColumn_aMaxTimes.Width = 80;
            // 
            // dgvColumn_aLOT
            // 
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.dgvColumn_aLOT.DefaultCellStyle = dataGridViewCellStyle5;
            this.dgvColumn_aLOT.HeaderText = "現在累計口數";
            this.dgvColumn_aLOT.Name = "dgvColumn_aLOT";
            this.dgvColumn_aLOT.Width = 80;
            // 
            // dgvColumn_aMaxLOT
            // 
            this.dgvColumn_aMaxLOT.HeaderText = "累計口數上限";
            this.dgvColumn_aMaxLOT.Name = "dgvColumn_aMaxLOT";
            this.dgvColumn_aMaxLOT.Width = 80;
            // 
            // dgvColumn_aRejection
            // 
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.dgvColumn_aRejection.DefaultCellStyle = dataGridViewCellStyle6;
            this.dgvColumn_aRejection.HeaderText = "現在拒絕次數";
            this.dgvColumn_aRejection.Name = "dgvColumn_aRejection";
            this.dgvColumn_aRejection.Width = 80;
            // 
            // dgvColumn_aMaxRejection
            // 
            this.dgvColumn_aMaxRejection.HeaderText = "累計拒絕上限";
            this.dgvColumn_aMaxRejection.Name = "dgvColumn_aMaxRejection";
            this.dgvColumn_aMaxRejection.Width = 80;
            // 
            // dgvColumn_aMidnightReset
            // 
            this.dgvColumn_aMidnightReset.HeaderText = "每日00:00 歸零";
            this.dgvColumn_aMidnightReset.Name = "dgvColumn_aMidnightReset";
            this.dgvColumn_aMidnightReset.Width = 70;
            // 
            // AlarmSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(850, 608);
            this.Controls.Add(this.btnClrAll);
            this.Controls.Add(this.btnModify);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lbTips);
            this.Controls.Add(this.gbNotify);
            this.Controls.Add(this.spAlarm);
            this.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "AlarmSettingForm";
            this.Text = "警示狀態 及 設定";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AlarmSettingForm_FormClosing);
            this.Load += new System.EventHandler(this.AlarmSettingForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.edCurNotifyCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.edNotifyCountReject)).EndInit();
            this.gbNotify.ResumeLayout(false);
            this.gbNotify.PerformLayout();
            this.spAlarm.Panel1.ResumeLayout(false);
            this.spAlarm.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spAlarm)).EndInit();
            this.spAlarm.ResumeLayout(false);
            this.gbModAlarm.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvOrderAlarm)).EndInit();
            this.gbAccAlarm.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAccountAlarm)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnClrAll;
        private System.Windows.Forms.Button btnModify;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lbTips;
        private System.Windows.Forms.CheckBox cbNotifyAPP;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.ImageList playImages;
        private System.Windows.Forms.Button btnPlay;
        private System.Windows.Forms.TextBox edSoundFile;
        private System.Windows.Forms.NumericUpDown edCurNotifyCount;
        private System.Windows.Forms.NumericUpDown edNotifyCountReject;
        private System.Windows.Forms.GroupBox gbNotify;
        private System.Windows.Forms.Label lbNotifyCountTip;
        private System.Windows.Forms.Label lbCurNotifyCount;
        private System.Windows.Forms.Label lbNotifyCountReject;
        private System.Windows.Forms.CheckBox cbNotifySound;
        private System.Windows.Forms.SplitContainer spAlarm;
        private System.Windows.Forms.GroupBox gbModAlarm;
        private System.Windows.Forms.DataGridView dgvOrderAlarm;
        private System.Windows.Forms.Label lbSymbolGroupTip;
        private System.Windows.Forms.GroupBox gbAccAlarm;
        private System.Windows.Forms.DataGridView dgvAccountAlarm;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvColumn_oEnabled;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oName;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oTimes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oMaxTimes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oLOT;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oMaxLOT;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oRejection;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_oMaxRejection;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvColumn_oMidnightReset;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvColumn_aEnabled;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aName;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aTimes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aMaxTimes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aLOT;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aMaxLOT;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aRejection;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvColumn_aMaxRejection;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dgvColumn_aMidnightReset;
    }
}
