/*
 * Shows a modeless, always-on-top dialog telling the user how to restart the program as
 * administrator.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Core.BaseImplMCTP
{
    /// <summary>
    /// 說明視窗: 下單元件未以系統管理員身分開啟時，說明如何以系統管理員身分重啟程式
    /// </summary>
    public class AdminHelpForm : Form
    {
        public AdminHelpForm()
        {
            var label = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = "未使用系統管理員開啟程式，下單元件無法啟用。\r\n\r\n" +
                       "請關閉程式後，在程式捷徑上按右鍵，選擇「以系統管理員身分執行」；\r\n" +
                       "或在捷徑的「內容 > 相容性」中勾選「以系統管理員身分執行此程式」。",
            };
            var ok = new Button { Text = "確定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => Close();

            Text = "請以系統管理員身分執行";
            ClientSize = new Size(460, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            // The fill label is added before the bottom button so docking lays out the button
            // first and the label takes only the space left.
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public static void HelpFormShow()
        {
            // Show returns at once rather than waiting for the user to close the form.
            new AdminHelpForm().Show();
        }
    }
}
