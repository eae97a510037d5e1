/*
 * Shows a borderless, topmost login dialog that trades a typed username and password for login
 * information from the broker login object passed to the constructor. On load it repairs the
 * stored settings and restores the remembered name and its checkbox. It also shows three version
 * strings from the broker login and zips the local Logs folder into a timestamped archive.
 * CheckLogin runs on Enter in either text box or a click on the login label, and on success it
 * keeps the result in _tmpLogin and closes the dialog. ShowLoginDialog then saves or clears the
 * remembered name and returns _tmpLogin.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;
using Core.BaseImplMCTP.Tools;
using Core.BaseImplMCTP.OEM;

namespace RALVERIX.Forms
{
	public class BrokerLoginForm : Form
	{
		private System.ComponentModel.IContainer components;

		private Panel pnlTest;

		private TextBox txtUsername;

		private Panel pnlContainer;

		private Label label3;

		private MaskedTextBox txtPassword;
		private Label labelExit;
		private Label labelLogin;
		private Label labelSetup2;
		private Label labelExit2;
		private Label labelForget2;
		private Label labelLogin2;
		private Label labelBackground2;
		private CheckBox chkSaveName;
		private Label labOrderVer;
		private Label labMainVer;
		private RadioButton rbtnSim;
		private RadioButton rbtnMain;
		private Label labDatafeedVer;
		/// <summary>
		/// Written only by a successful CheckLogin and never cleared, so it stays null when the
		/// user exits without logging in.
		/// </summary>
		private OEMLoginInfo _tmpLogin;
		private CheckBox cb_ForTest;
		/// <summary>
		/// Non-null once the constructor returns; CheckLogin and the version labels in the Load
		/// handler both read it.
		/// </summary>
		private ABrokerLogin _brokerLogin;
        private Label label1;
        private Label label2;

		/// <summary>
		/// False if the checkbox has not been created.
		/// </summary>
		public bool LoginForTest { get { return this.cb_ForTest?.Checked ?? false; } }

		/// <summary>
		/// 初始化一個新的 <c>BrokerLoginForm</c>，並關聯到指定的 <paramref name="brokerLogin"/>
		/// </summary>
		/// <param name="brokerLogin"></param>
		public BrokerLoginForm(ABrokerLogin brokerLogin)
		{
			InitializeComponent();

			if (brokerLogin == null)
			{
				throw new ArgumentNullException("brokerLogin 不可為 Null");
			}

			_brokerLogin = brokerLogin;
		}

		/// <summary>
		/// 0 selects rbtnMain and 1 selects rbtnSim; any other value written selects rbtnMain.
		/// </summary>
		private int ServerSelect
		{
			get
			{
				// If neither button is checked, this starting value means the getter still reports
				// 0.
				int serverSelect = 0;
				if (rbtnMain.Checked)
				{
					serverSelect = 0;
				}
				else if (rbtnSim.Checked)
				{
					serverSelect = 1;
				}
				return serverSelect;
			}
			set
			{
				if (value == 1)
					rbtnSim.Checked = true;
				else
					rbtnMain.Checked = true;
			}
		}

		private void CheckLogin()
		{
			string username = this.txtUsername.Text;
			string password = this.txtPassword.Text;
			// Only null or empty fails this check, so whitespace-only input is still passed to the
			// broker login.
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			{
				MessageBox.Show("請輸入登入帳號及密碼");
				return;
			}

			ABrokerLogin login = this._brokerLogin;

			try
			{
				// A null result, or one whose HasInfo is false, counts as a rejected login, not an
				// error.
				OEMLoginInfo loginInfo = login.GetOEMLoginInformation(username, password, null);
				if (loginInfo == null || !loginInfo.HasInfo)
				{
					// loginInfo may be null here, and then only the prefix is shown.
					MessageBox.Show("登入失敗: " + loginInfo?.ServerMsg);
					return;
				}

				this._tmpLogin = loginInfo;

				// Setting DialogResult closes the modal dialog; every failure path returns early
				// and leaves the form open for another try.
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show("發生錯誤: " + ex.Message);
			}
		}

		/// <summary>
		/// 建議使用此方式來顯示登入視窗，並取得登入Info
		/// </summary>
		/// <returns></returns>
		public OEMLoginInfo ShowLoginDialog()
		{
			try
			{
				// This returns on a successful login and on Exit alike, so the remembered name is
				// saved or cleared either way.
				base.ShowDialog();

				if (chkSaveName.Checked)
				{
					Properties.Settings.Default.CheckState = true;
					Properties.Settings.Default.LoginUser = txtUsername.Text;
					Properties.Settings.Default.Save();
				}
				else
				{
					Properties.Settings.Default.CheckState = false;
					Properties.Settings.Default.LoginUser = "";
					Properties.Settings.Default.Save();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("無法完成登入程序: " + ex.Message);
			}

			// Null unless a login succeeded during this dialog.
			return this._tmpLogin;
		}

		/// <summary>
		/// 不建議使用此方式取得登入Info，請改使用 <see cref="ShowLoginDialog()"/>
		/// </summary>
		/// <returns></returns>
        [Obsolete("建議改使用 ShowLoginDialog 取得登入資訊")]
        public new DialogResult ShowDialog()
        {
            // This dialog returns OK only after a successful login, but the remembered name is
            // never saved or cleared on this path, because that happens only in ShowLoginDialog.
            return base.ShowDialog();
        }

		private void BrokerLogin_Load(object sender, EventArgs e)
		{
			// Settings are validated before CheckState and LoginUser are read from them.
			SettingsValidator.ValidateAndAutoFix(Properties.Settings.Default);

			// The test option is visible only when the system lock exists.
			this.cb_ForTest.Visible = OEMTestFlagChecker.DoesSystemLockExist();

			chkSaveName.Checked = Properties.Settings.Default.CheckState;
			
			txtUsername.Text = Properties.Settings.Default.LoginUser;
			
			// These overwrite the version text set at design time.
			labMainVer.Text = _brokerLogin.MCVersion;
			labOrderVer.Text = _brokerLogin.BKVersion;
			labDatafeedVer.Text = _brokerLogin.DFVersion;

			ZipMClog();

			this.Activate();
		}

		private void ZipMClog()
		{
			// One captured time names both the archive and the folder inside it, so the two always
			// match; for example, 14:07 gives names ending in 1407.
			DateTime today = DateTime.Now;
			string logPath = System.IO.Path.Combine(Application.LocalUserAppDataPath.ToString(), "Logs");
			string zipDir = System.IO.Path.Combine(Application.LocalUserAppDataPath.ToString(), "MCLogZip");
			// The name has minute resolution, so opening the form twice within one minute targets
			// the same archive file.
			string zipPath = System.IO.Path.Combine(zipDir, String.Format("{0}.zip", today.ToString("yyyyMMddHHmm")));
			// Creating the folder and deleting an old archive happen outside the try below, so
			// exceptions from those steps are not caught by this method.
			if (!System.IO.Directory.Exists(zipDir))
			{
				System.IO.Directory.CreateDirectory(zipDir);
			}

			// FileMode.OpenOrCreate below does not truncate, so an older archive with this name is
			// removed first and the new one never sits on top of its bytes.
			if (System.IO.File.Exists(zipPath))
			{
				System.IO.File.Delete(zipPath);
			}
			try
			{
				// With no Logs folder no archive is written, though MCLogZip is still created
				// above.
				if (Directory.Exists(logPath))
				{
					using (FileStream fs = new FileStream(zipPath, FileMode.OpenOrCreate))
					{
						// Entry names use the system ANSI code page, so log file names in the
						// local language keep their characters.
						using (ZipFile zip = new ZipFile(Encoding.Default))
						{
							// Entries go under a folder with the same timestamp as the archive
							// name.
							zip.AddDirectory(logPath, today.ToString("yyyyMMddHHmm"));

							// This reads the clock again, so the comment time can differ slightly
							// from the timestamp used in the names.
							zip.Comment = "This zip was created at " + System.DateTime.Now.ToString("G");

							zip.Save(fs);
						}
					}
				}
			}
			catch (Exception zipException)
			{
				// A zipping failure is reported but does not stop the Load handler, so the login
				// form still opens.
				MessageBox.Show(
					"MultichartLog檔壓縮Exception:" + zipException.Message, "元大MultiCharts");
			}
		}

		protected override void OnShown(EventArgs e)
		{
			txtUsername.SelectionLength = 0;
			// Puts the caret after a remembered name, with nothing selected.
			txtUsername.SelectionStart = txtUsername.Text.Length;
			base.OnShown(e);
		}

		private void txtUsername_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				this.CheckLogin();
			};
		}

		private void txtPassword_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				this.CheckLogin();
			};
		}

		private void labelLogin_Click(object sender, EventArgs e)
		{
			this.CheckLogin();			
		}

		private void labelExit_Click(object sender, EventArgs e)
		{
			// Closing a modal dialog makes ShowDialog return with DialogResult.Cancel, leaving
			// _tmpLogin null unless a login already succeeded.
			this.Close();
		}

		private void labelSetup_Click(object sender, EventArgs e)
		{
        }

		private void BrokerLogin_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
				this.CheckLogin();
		}

		private void labelLogin_MouseLeave(object sender, EventArgs e)
		{
			labelLogin.Image = RALVERIX.Properties.Resources.labelLogin_Image;
		}

		private void labelLogin_MouseEnter(object sender, EventArgs e)
		{
			labelLogin.Image = RALVERIX.Properties.Resources.labelLogin2_Image;
		}

		/// <summary>
		/// The hover image is set again on every mouse movement over the label, and the MouseLeave
		/// handler restores the normal image.
		/// </summary>
		private void labelExit_MouseMove(object sender, MouseEventArgs e)
		{
			labelExit.Image = RALVERIX.Properties.Resources.labelExit2_Image;
		}

		private void labelExit_MouseLeave(object sender, EventArgs e)
		{
			labelExit.Image = RALVERIX.Properties.Resources.labelExit_Image;
		}

		private void comboBoxServer_SelectedIndexChanged(object sender, EventArgs e)
		{
        }

        #region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so it stays null here and only the
			// base disposal runs.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.pnlTest = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cb_ForTest = new System.Windows.Forms.CheckBox();
			this.labDatafeedVer = new System.Windows.Forms.Label();
			this.rbtnSim = new System.Windows.Forms.RadioButton();
			this.rbtnMain = new System.Windows.Forms.RadioButton();
			this.labMainVer = new System.Windows.Forms.Label();
			this.labOrderVer = new System.Windows.Forms.Label();
			this.chkSaveName = new System.Windows.Forms.CheckBox();
			this.labelBackground2 = new System.Windows.Forms.Label();
			this.labelSetup2 = new System.Windows.Forms.Label();
			this.labelExit2 = new System.Windows.Forms.Label();
			this.labelForget2 = new System.Windows.Forms.Label();
			this.labelLogin2 = new System.Windows.Forms.Label();
			this.labelExit = new System.Windows.Forms.Label();
			this.labelLogin = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.MaskedTextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.pnlContainer.SuspendLayout();
			this.pnlTest.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlContainer
			// 
			this.pnlContainer.Controls.Add(this.pnlTest);
			this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContainer.Location = new System.Drawing.Point(0, 0);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(459, 309);
			this.pnlContainer.TabIndex = 1;
			// 
			// pnlTest
			// 
			this.pnlTest.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pnlTest.BackgroundImage = global::RALVERIX.Properties.Resources.元大登入_20210504;
			this.pnlTest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlTest.Controls.Add(this.label2);
			this.pnlTest.Controls.Add(this.label1);
			this.pnlTest.Controls.Add(this.cb_ForTest);
			this.pnlTest.Controls.Add(this.labDatafeedVer);
			this.pnlTest.Controls.Add(this.rbtnSim);
			this.pnlTest.Controls.Add(this.rbtnMain);
			this.pnlTest.Controls.Add(this.labMainVer);
			this.pnlTest.Controls.Add(this.labOrderVer);
			this.pnlTest.Controls.Add(this.chkSaveName);
			this.pnlTest.Controls.Add(this.labelBackground2);
			this.pnlTest.Controls.Add(this.labelSetup2);
			this.pnlTest.Controls.Add(this.labelExit2);
			this.pnlTest.Controls.Add(this.labelForget2);
			this.pnlTest.Controls.Add(this.labelLogin2);
			this.pnlTest.Controls.Add(this.labelExit);
			this.pnlTest.Controls.Add(this.labelLogin);
			this.pnlTest.Controls.Add(this.txtPassword);
			this.pnlTest.Controls.Add(this.label3);
			this.pnlTest.Controls.Add(this.txtUsername);
			this.pnlTest.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlTest.Location = new System.Drawing.Point(0, 0);
			this.pnlTest.Name = "pnlTest";
			this.pnlTest.Size = new System.Drawing.Size(459, 309);
			this.pnlTest.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.label2.ForeColor = System.Drawing.Color.White;
			this.label2.Location = new System.Drawing.Point(171, 281);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(110, 13);
			this.label2.TabIndex = 24;
			this.label2.Text = "統一編號 12345678";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("新細明體", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.label1.Location = new System.Drawing.Point(170, 223);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(108, 11);
			this.label1.TabIndex = 23;
			this.label1.Text = "顧問專線 02-0000-0000";
			// 
			// cb_ForTest
			// 
			this.cb_ForTest.AutoSize = true;
			this.cb_ForTest.Location = new System.Drawing.Point(190, 168);
			this.cb_ForTest.Name = "cb_ForTest";
			this.cb_ForTest.Size = new System.Drawing.Size(59, 16);
			this.cb_ForTest.TabIndex = 22;
			this.cb_ForTest.Text = "ForTest";
			this.cb_ForTest.UseVisualStyleBackColor = true;
			this.cb_ForTest.Visible = false;
			// 
			// labDatafeedVer
			// 
			this.labDatafeedVer.AutoSize = true;
			this.labDatafeedVer.BackColor = System.Drawing.Color.Transparent;
			this.labDatafeedVer.Font = new System.Drawing.Font("新細明體", 8F);
			this.labDatafeedVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this.labDatafeedVer.Location = new System.Drawing.Point(386, 240);
			this.labDatafeedVer.Name = "labDatafeedVer";
			this.labDatafeedVer.Size = new System.Drawing.Size(44, 11);
			this.labDatafeedVer.TabIndex = 21;
			this.labDatafeedVer.Text = "1.0.3.680";
			// 
			// rbtnSim
			// 
			this.rbtnSim.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.rbtnSim.AutoSize = true;
			this.rbtnSim.BackColor = System.Drawing.Color.Transparent;
			this.rbtnSim.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(151)))));
			this.rbtnSim.Location = new System.Drawing.Point(339, 72);
			this.rbtnSim.Name = "rbtnSim";
			this.rbtnSim.Size = new System.Drawing.Size(14, 13);
			this.rbtnSim.TabIndex = 20;
			this.rbtnSim.TabStop = true;
			this.rbtnSim.UseVisualStyleBackColor = false;
			this.rbtnSim.Visible = false;
			// 
			// rbtnMain
			// 
			this.rbtnMain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.rbtnMain.AutoSize = true;
			this.rbtnMain.BackColor = System.Drawing.Color.Transparent;
			this.rbtnMain.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(151)))));
			this.rbtnMain.Location = new System.Drawing.Point(228, 72);
			this.rbtnMain.Name = "rbtnMain";
			this.rbtnMain.Size = new System.Drawing.Size(14, 13);
			this.rbtnMain.TabIndex = 19;
			this.rbtnMain.TabStop = true;
			this.rbtnMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.rbtnMain.UseVisualStyleBackColor = false;
			this.rbtnMain.Visible = false;
			// 
			// labMainVer
			// 
			this.labMainVer.AutoSize = true;
			this.labMainVer.BackColor = System.Drawing.Color.Transparent;
			this.labMainVer.Font = new System.Drawing.Font("新細明體", 8F);
			this.labMainVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this.labMainVer.Location = new System.Drawing.Point(93, 240);
			this.labMainVer.Name = "labMainVer";
			this.labMainVer.Size = new System.Drawing.Size(34, 11);
			this.labMainVer.TabIndex = 18;
			this.labMainVer.Text = "6.0.3.0";
			// 
			// labOrderVer
			// 
			this.labOrderVer.AutoSize = true;
			this.labOrderVer.BackColor = System.Drawing.Color.Transparent;
			this.labOrderVer.Font = new System.Drawing.Font("新細明體", 8F);
			this.labOrderVer.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this.labOrderVer.Location = new System.Drawing.Point(243, 241);
			this.labOrderVer.Name = "labOrderVer";
			this.labOrderVer.Size = new System.Drawing.Size(39, 11);
			this.labOrderVer.TabIndex = 17;
			this.labOrderVer.Text = "12.2.1.0";
			// 
			// chkSaveName
			// 
			this.chkSaveName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkSaveName.AutoSize = true;
			this.chkSaveName.BackColor = System.Drawing.Color.Transparent;
			this.chkSaveName.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkSaveName.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkSaveName.ForeColor = System.Drawing.SystemColors.Desktop;
			this.chkSaveName.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.chkSaveName.Location = new System.Drawing.Point(360, 161);
			this.chkSaveName.Name = "chkSaveName";
			this.chkSaveName.Size = new System.Drawing.Size(15, 14);
			this.chkSaveName.TabIndex = 3;
			this.chkSaveName.UseVisualStyleBackColor = false;
			// 
			// labelBackground2
			// 
			this.labelBackground2.AutoSize = true;
			this.labelBackground2.Location = new System.Drawing.Point(562, 213);
			this.labelBackground2.Name = "labelBackground2";
			this.labelBackground2.Size = new System.Drawing.Size(33, 12);
			this.labelBackground2.TabIndex = 16;
			this.labelBackground2.Text = "label1";
			this.labelBackground2.Visible = false;
			// 
			// labelSetup2
			// 
			this.labelSetup2.BackColor = System.Drawing.Color.Transparent;
			this.labelSetup2.Location = new System.Drawing.Point(549, 156);
			this.labelSetup2.Name = "labelSetup2";
			this.labelSetup2.Size = new System.Drawing.Size(72, 23);
			this.labelSetup2.TabIndex = 14;
			this.labelSetup2.Visible = false;
			// 
			// labelExit2
			// 
			this.labelExit2.BackColor = System.Drawing.Color.Transparent;
			this.labelExit2.Location = new System.Drawing.Point(549, 119);
			this.labelExit2.Name = "labelExit2";
			this.labelExit2.Size = new System.Drawing.Size(72, 23);
			this.labelExit2.TabIndex = 13;
			this.labelExit2.Visible = false;
			// 
			// labelForget2
			// 
			this.labelForget2.BackColor = System.Drawing.Color.Transparent;
			this.labelForget2.Location = new System.Drawing.Point(549, 82);
			this.labelForget2.Name = "labelForget2";
			this.labelForget2.Size = new System.Drawing.Size(72, 23);
			this.labelForget2.TabIndex = 12;
			this.labelForget2.Visible = false;
			// 
			// labelLogin2
			// 
			this.labelLogin2.BackColor = System.Drawing.Color.Transparent;
			this.labelLogin2.Location = new System.Drawing.Point(549, 45);
			this.labelLogin2.Name = "labelLogin2";
			this.labelLogin2.Size = new System.Drawing.Size(72, 23);
			this.labelLogin2.TabIndex = 11;
			this.labelLogin2.Visible = false;
			// 
			// labelExit
			// 
			this.labelExit.BackColor = System.Drawing.Color.Transparent;
			this.labelExit.Image = global::RALVERIX.Properties.Resources.labelExit_Image;
			this.labelExit.Location = new System.Drawing.Point(272, 187);
			this.labelExit.Name = "labelExit";
			this.labelExit.Size = new System.Drawing.Size(72, 23);
			this.labelExit.TabIndex = 6;
			this.labelExit.Click += new System.EventHandler(this.labelExit_Click);
			this.labelExit.MouseLeave += new System.EventHandler(this.labelExit_MouseLeave);
			this.labelExit.MouseMove += new System.Windows.Forms.MouseEventHandler(this.labelExit_MouseMove);
			// 
			// labelLogin
			// 
			this.labelLogin.BackColor = System.Drawing.Color.Transparent;
			this.labelLogin.Image = global::RALVERIX.Properties.Resources.labelLogin_Image;
			this.labelLogin.Location = new System.Drawing.Point(188, 187);
			this.labelLogin.Name = "labelLogin";
			this.labelLogin.Size = new System.Drawing.Size(72, 23);
			this.labelLogin.TabIndex = 4;
			this.labelLogin.Click += new System.EventHandler(this.labelLogin_Click);
			this.labelLogin.MouseEnter += new System.EventHandler(this.labelLogin_MouseEnter);
			this.labelLogin.MouseLeave += new System.EventHandler(this.labelLogin_MouseLeave);
			// 
			// txtPassword
			// 
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.txtPassword.Font = new System.Drawing.Font("Times New Roman", 7.5F);
			this.txtPassword.Location = new System.Drawing.Point(272, 129);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(158, 19);
			this.txtPassword.TabIndex = 2;
			this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(166, 22);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(0, 12);
			this.label3.TabIndex = 6;
			// 
			// txtUsername
			// 
			this.txtUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUsername.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.txtUsername.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtUsername.Font = new System.Drawing.Font("Times New Roman", 10F);
			this.txtUsername.Location = new System.Drawing.Point(272, 99);
			this.txtUsername.MaxLength = 20;
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(158, 23);
			this.txtUsername.TabIndex = 1;
			this.txtUsername.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUsername_KeyDown);
			// 
			// BrokerLoginForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(459, 309);
			this.Controls.Add(this.pnlContainer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "BrokerLoginForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Obbera MultiCharts";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.BrokerLogin_Load);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BrokerLogin_KeyPress);
			this.pnlContainer.ResumeLayout(false);
			this.pnlTest.ResumeLayout(false);
			this.pnlTest.PerformLayout();
			this.ResumeLayout(false);

        }
        #endregion
    }
}
