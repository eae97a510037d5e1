namespace Core.Setting
{
    partial class LogUploadForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.txtSalesperson = new System.Windows.Forms.TextBox();
            this.labSalesperson = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.cbDontShow = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnUpload = new System.Windows.Forms.Button();
            this.rbtOther = new System.Windows.Forms.RadioButton();
            this.rbtSetup = new System.Windows.Forms.RadioButton();
            this.rbtOrder = new System.Windows.Forms.RadioButton();
            this.rbtQM = new System.Windows.Forms.RadioButton();
            this.rbtLogin = new System.Windows.Forms.RadioButton();
            this.txtDescript = new System.Windows.Forms.TextBox();
            this.txtTel = new System.Windows.Forms.TextBox();
            this.txtMail = new System.Windows.Forms.TextBox();
            this.txtName = new System.Windows.Forms.RichTextBox();
            this.labDescript = new System.Windows.Forms.Label();
            this.labCategory = new System.Windows.Forms.Label();
            this.labTel = new System.Windows.Forms.Label();
            this.labMail = new System.Windows.Forms.Label();
            this.labName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tbBroker = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtSalesperson
            // 
            this.txtSalesperson.Location = new System.Drawing.Point(127, 116);
            this.txtSalesperson.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtSalesperson.Name = "txtSalesperson";
            this.txtSalesperson.Size = new System.Drawing.Size(228, 23);
            this.txtSalesperson.TabIndex = 23;
            // 
            // labSalesperson
            // 
            this.labSalesperson.AutoSize = true;
            this.labSalesperson.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labSalesperson.Location = new System.Drawing.Point(28, 121);
            this.labSalesperson.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labSalesperson.Name = "labSalesperson";
            this.labSalesperson.Size = new System.Drawing.Size(87, 16);
            this.labSalesperson.TabIndex = 35;
            this.labSalesperson.Text = "營業員\u3000：";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(201, 505);
            this.btnReset.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(88, 44);
            this.btnReset.TabIndex = 34;
            this.btnReset.Text = "重新輸入";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // cbDontShow
            // 
            this.cbDontShow.AutoSize = true;
            this.cbDontShow.Location = new System.Drawing.Point(31, 476);
            this.cbDontShow.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cbDontShow.Name = "cbDontShow";
            this.cbDontShow.Size = new System.Drawing.Size(110, 20);
            this.cbDontShow.TabIndex = 32;
            this.cbDontShow.Text = "不預覽直接傳送";
            this.cbDontShow.UseVisualStyleBackColor = true;
            this.cbDontShow.CheckedChanged += new System.EventHandler(this.cbDontShow_CheckedChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(310, 505);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(88, 44);
            this.btnCancel.TabIndex = 36;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnUpload
            // 
            this.btnUpload.Location = new System.Drawing.Point(91, 505);
            this.btnUpload.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(88, 44);
            this.btnUpload.TabIndex = 33;
            this.btnUpload.Text = "預覽";
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // rbtOther
            // 
            this.rbtOther.AutoSize = true;
            this.rbtOther.Checked = true;
            this.rbtOther.Font = new System.Drawing.Font("新細明體", 11F);
            this.rbtOther.Location = new System.Drawing.Point(410, 208);
            this.rbtOther.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.rbtOther.Name = "rbtOther";
            this.rbtOther.Size = new System.Drawing.Size(55, 19);
            this.rbtOther.TabIndex = 29;
            this.rbtOther.TabStop = true;
            this.rbtOther.Text = "其他";
            this.rbtOther.UseVisualStyleBackColor = true;
            // 
            // rbtSetup
            // 
            this.rbtSetup.AutoSize = true;
            this.rbtSetup.Font = new System.Drawing.Font("新細明體", 11F);
            this.rbtSetup.Location = new System.Drawing.Point(338, 208);
            this.rbtSetup.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.rbtSetup.Name = "rbtSetup";
            this.rbtSetup.Size = new System.Drawing.Size(55, 19);
            this.rbtSetup.TabIndex = 28;
            this.rbtSetup.Text = "設定";
            this.rbtSetup.UseVisualStyleBackColor = true;
            // 
            // rbtOrder
            // 
            this.rbtOrder.AutoSize = true;
            this.rbtOrder.Font = new System.Drawing.Font("新細明體", 11F);
            this.rbtOrder.Location = new System.Drawing.Point(265, 208);
            this.rbtOrder.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.rbtOrder.Name = "rbtOrder";
            this.rbtOrder.Size = new System.Drawing.Size(55, 19);
            this.rbtOrder.TabIndex = 27;
            this.rbtOrder.Text = "下單";
            this.rbtOrder.UseVisualStyleBackColor = true;
            // 
            // rbtQM
            // 
            this.rbtQM.AutoSize = true;
            this.rbtQM.Font = new System.Drawing.Font("新細明體", 11F);
            this.rbtQM.Location = new System.Drawing.Point(203, 208);
            this.rbtQM.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.rbtQM.Name = "rbtQM";
            this.rbtQM.Size = new System.Drawing.Size(55, 19);
            this.rbtQM.TabIndex = 26;
            this.rbtQM.Text = "行情";
            this.rbtQM.UseVisualStyleBackColor = true;
            // 
            // rbtLogin
            // 
            this.rbtLogin.AutoSize = true;
            this.rbtLogin.Font = new System.Drawing.Font("新細明體", 11F);
            this.rbtLogin.Location = new System.Drawing.Point(132, 208);
            this.rbtLogin.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.rbtLogin.Name = "rbtLogin";
            this.rbtLogin.Size = new System.Drawing.Size(55, 19);
            this.rbtLogin.TabIndex = 24;
            this.rbtLogin.Text = "登入";
            this.rbtLogin.UseVisualStyleBackColor = true;
            // 
            // txtDescript
            // 
            this.txtDescript.Font = new System.Drawing.Font("新細明體", 11F);
            this.txtDescript.Location = new System.Drawing.Point(31, 296);
            this.txtDescript.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtDescript.Multiline = true;
            this.txtDescript.Name = "txtDescript";
            this.txtDescript.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDescript.Size = new System.Drawing.Size(444, 141);
            this.txtDescript.TabIndex = 30;
            // 
            // txtTel
            // 
            this.txtTel.Location = new System.Drawing.Point(357, 20);
            this.txtTel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtTel.Name = "txtTel";
            this.txtTel.Size = new System.Drawing.Size(126, 23);
            this.txtTel.TabIndex = 18;
            // 
            // txtMail
            // 
            this.txtMail.Font = new System.Drawing.Font("新細明體", 10F);
            this.txtMail.Location = new System.Drawing.Point(127, 65);
            this.txtMail.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtMail.Name = "txtMail";
            this.txtMail.Size = new System.Drawing.Size(353, 23);
            this.txtMail.TabIndex = 21;
            // 
            // txtName
            // 
            this.txtName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtName.Font = new System.Drawing.Font("新細明體", 10F);
            this.txtName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtName.Location = new System.Drawing.Point(127, 19);
            this.txtName.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(115, 29);
            this.txtName.TabIndex = 17;
            this.txtName.Text = "";
            // 
            // labDescript
            // 
            this.labDescript.AutoSize = true;
            this.labDescript.Font = new System.Drawing.Font("新細明體", 12F);
            this.labDescript.Location = new System.Drawing.Point(28, 255);
            this.labDescript.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labDescript.Name = "labDescript";
            this.labDescript.Size = new System.Drawing.Size(87, 16);
            this.labDescript.TabIndex = 25;
            this.labDescript.Text = "問題描述：";
            // 
            // labCategory
            // 
            this.labCategory.AutoSize = true;
            this.labCategory.Font = new System.Drawing.Font("新細明體", 12F);
            this.labCategory.Location = new System.Drawing.Point(28, 168);
            this.labCategory.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labCategory.Name = "labCategory";
            this.labCategory.Size = new System.Drawing.Size(87, 16);
            this.labCategory.TabIndex = 22;
            this.labCategory.Text = "券商\u3000\u3000：";
            // 
            // labTel
            // 
            this.labTel.AutoSize = true;
            this.labTel.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.labTel.Location = new System.Drawing.Point(247, 24);
            this.labTel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labTel.Name = "labTel";
            this.labTel.Size = new System.Drawing.Size(87, 16);
            this.labTel.TabIndex = 20;
            this.labTel.Text = "連絡電話：";
            // 
            // labMail
            // 
            this.labMail.AutoSize = true;
            this.labMail.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.labMail.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labMail.Location = new System.Drawing.Point(27, 71);
            this.labMail.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labMail.Name = "labMail";
            this.labMail.Size = new System.Drawing.Size(91, 19);
            this.labMail.TabIndex = 19;
            this.labMail.Text = " E-Mail \u3000：";
            // 
            // labName
            // 
            this.labName.AutoSize = true;
            this.labName.Font = new System.Drawing.Font("新細明體", 12F);
            this.labName.Location = new System.Drawing.Point(28, 24);
            this.labName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labName.Name = "labName";
            this.labName.Size = new System.Drawing.Size(87, 16);
            this.labName.TabIndex = 16;
            this.labName.Text = "姓名\u3000\u3000：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("新細明體", 12F);
            this.label1.Location = new System.Drawing.Point(28, 211);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 16);
            this.label1.TabIndex = 37;
            this.label1.Text = "問題類型：";
            // 
            // tbBroker
            // 
            this.tbBroker.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tbBroker.Font = new System.Drawing.Font("新細明體", 10F);
            this.tbBroker.Location = new System.Drawing.Point(127, 164);
            this.tbBroker.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tbBroker.Name = "tbBroker";
            this.tbBroker.ReadOnly = true;
            this.tbBroker.Size = new System.Drawing.Size(348, 23);
            this.tbBroker.TabIndex = 38;
            this.tbBroker.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tbBroker_MouseClick);
            // 
            // LogUploadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(505, 575);
            this.Controls.Add(this.tbBroker);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtSalesperson);
            this.Controls.Add(this.labSalesperson);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.cbDontShow);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.rbtOther);
            this.Controls.Add(this.rbtSetup);
            this.Controls.Add(this.rbtOrder);
            this.Controls.Add(this.rbtQM);
            this.Controls.Add(this.rbtLogin);
            this.Controls.Add(this.txtDescript);
            this.Controls.Add(this.txtTel);
            this.Controls.Add(this.txtMail);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.labDescript);
            this.Controls.Add(this.labCategory);
            this.Controls.Add(this.labTel);
            this.Controls.Add(this.labMail);
            this.Controls.Add(this.labName);
            this.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "LogUploadForm";
            this.Text = "Log上傳";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.LogUploadForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtSalesperson;
        private System.Windows.Forms.Label labSalesperson;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.CheckBox cbDontShow;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.RadioButton rbtOther;
        private System.Windows.Forms.RadioButton rbtSetup;
        private System.Windows.Forms.RadioButton rbtOrder;
        private System.Windows.Forms.RadioButton rbtQM;
        private System.Windows.Forms.RadioButton rbtLogin;
        private System.Windows.Forms.TextBox txtDescript;
        private System.Windows.Forms.TextBox txtTel;
        private System.Windows.Forms.TextBox txtMail;
        private System.Windows.Forms.RichTextBox txtName;
        private System.Windows.Forms.Label labDescript;
        private System.Windows.Forms.Label labCategory;
        private System.Windows.Forms.Label labTel;
        private System.Windows.Forms.Label labMail;
        private System.Windows.Forms.Label labName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbBroker;
    }
}
