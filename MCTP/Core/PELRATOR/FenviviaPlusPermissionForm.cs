using System.Drawing;
using System.Windows.Forms;

namespace Core.PELRATOR
{
    /// <summary>
    /// Shown when strategy management is opened without its permission: Yes signs in again to
    /// read the permission anew, No opens the purchase page, Cancel does nothing.
    /// </summary>
    public class FenviviaPlusPermissionForm : Form
    {
        public FenviviaPlusPermissionForm()
        {
            Text = "策略管理權限";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 120);

            var message = new Label
            {
                Text = "您尚未啟用策略管理功能。\n已購買授權請重新登入，或前往購買授權。",
                Location = new Point(12, 12),
                Size = new Size(336, 50)
            };
            var loginButton = new Button { Text = "重新登入", DialogResult = DialogResult.Yes, Location = new Point(12, 76), Size = new Size(100, 30) };
            var buyButton = new Button { Text = "購買授權", DialogResult = DialogResult.No, Location = new Point(130, 76), Size = new Size(100, 30) };
            var cancelButton = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(248, 76), Size = new Size(100, 30) };

            Controls.AddRange(new Control[] { message, loginButton, buyButton, cancelButton });
            AcceptButton = loginButton;
            CancelButton = cancelButton;
        }
    }
}
