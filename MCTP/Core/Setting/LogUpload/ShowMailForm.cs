/*
 * Shows the log-upload mail of a MailSender before it is sent, and lets the user send or cancel.
 * ShowMailContent copies the sender's date range into two pickers and then shows the form as a
 * modal dialog. Changing either picker writes the dates back into the sender and rebuilds the
 * preview text, so subject, body and attachment list follow the chosen range. The range row is
 * shown only when the sender asks for it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Core.Setting.LogUpload
{
    /// <summary>
    /// Preview of the log-upload mail: its text, the files it carries, and the log date range
    /// when the sender offers one.
    /// </summary>
    public class ShowMailForm : Form
    {
        private readonly TextBox _content = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel _range = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly DateTimePicker _from = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly DateTimePicker _to = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private MailSender _sender;

        public ShowMailForm()
        {
            Text = "Log上傳預覽";
            Size = new Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;

            Button send = new Button { Text = "傳送", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            // Right-to-left flow puts the first control added, cancel, at the far right, with send
            // to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(send);
            AcceptButton = send;
            CancelButton = cancel;

            _range.Controls.Add(new Label { Text = "指定日期區間", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            _range.Controls.Add(_from);
            _range.Controls.Add(new Label { Text = "~", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            _range.Controls.Add(_to);
            _from.ValueChanged += (o, e) => ShowContent();
            _to.ValueChanged += (o, e) => ShowContent();

            // The filling text box is added before the docked panels. Controls added later dock
            // first, so the top and bottom panels take their edges and the text fills what is
            // left.
            Controls.Add(_content);
            Controls.Add(_range);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Returns true when the user chooses to send.
        /// </summary>
        public bool ShowMailContent(MailSender sender, string caption)
        {
            // The sender is cleared before the pickers are set. Setting a picker raises
            // ValueChanged, which calls ShowContent. With the new sender already set, setting
            // _from would copy the old _to date into its LogTo before _to was updated.
            _sender = null;
            Text = "【" + caption + "】Log上傳預覽";
            // Even with the row hidden, ShowContent still writes the picker dates back. They are
            // the sender's own dates with the time of day removed.
            _range.Visible = sender.ShowDateRange;
            _from.Value = sender.LogFrom;
            _to.Value = sender.LogTo;
            _sender = sender;
            // Called once by hand, because the pickers may not have changed and so may not have
            // raised ValueChanged.
            ShowContent();
            // Only the send button, or Enter through AcceptButton, returns OK. Closing the window
            // or cancelling gives false.
            return ShowDialog() == DialogResult.OK;
        }

        private void ShowContent()
        {
            if (_sender == null)
                return;
            // Only the dates are kept, so the range covers whole days from the sender's point of
            // view.
            _sender.LogFrom = _from.Value.Date;
            _sender.LogTo = _to.Value.Date;
            string text = "主旨: " + _sender.Subject + "\n\n" + _sender.Body + "\n附件:\n" + string.Join("\n", _sender.LogFiles);
            // Carriage returns are removed before splitting on '\n', so body text with CRLF or LF
            // line ends both appear as separate lines.
            _content.Lines = text.Replace("\r", "").Split('\n');
        }
    }
}
